/*
 * Holds a per-instance analytics client identifier that is generated once at construction.
 */
using System;
using System.Buffers;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Screamer.Core.Services.Statistics;

public class GoogleAnalytics
{
    private readonly string _clientId;

    public GoogleAnalytics()
    {
        // Maps the first ten bytes of a fresh GUID one-to-one to chars, giving a ten-character
        // string.
        ClientId = new(Guid.NewGuid()
            .ToByteArray()
            .Take(10)
            .Select(b => (char)b)
            .ToArray());
    }
    
    public string ClientId
    {
        get => _clientId;
        init => _clientId = value;
    }
}
