/*
 * Validates a user station before it is saved, yielding one message for each failed check.
 */
using System.Linq;
using System.Text.Json;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.Stations.Providers.Commands;
using Screamer.Core.Services.Utility.Hashing;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Screamer.Core.Services.Stations.Providers.UserStations.Commands;

public partial class SaveUserStation : ICommand
{
    /// <summary>
    /// Runs lazily: checks execute only as the caller enumerates, so one station can produce
    /// several messages.
    /// </summary>
    private static IEnumerable<string> GetErrors(string name, string url, UserStation station)
    {
        if (string.IsNullOrWhiteSpace(name)) yield return "Name missing";
        if (!Uri.IsWellFormedUriString(url, UriKind.Absolute)) yield return "Not a valid URL";
        
        // An empty lookup result is reported as a format error, and any entry whose text ends in
        // .xml rejects the station.
        var urls = GetMediaUriByHashedNameLookup(station);
        if (urls.Count == 0) yield return "Not a valid URL format";
        if (urls.Any(x=>x.ToString().EndsWith(".xml"))) yield return "Xml stations are not curretly supported";
    }
}
