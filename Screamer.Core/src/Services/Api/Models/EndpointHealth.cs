using Screamer.Core.Models;
using System;

namespace Screamer.Core.Services.Api.Models;

/// <summary>
///     Information about an endpoint used in a audio session, along with if it performed reasonably in that session.
/// </summary>
public record EndpointHealth
{
    public EndpointHealth()
    {
        Href = new Uri("about:blank");
    }

    /// <summary>
    /// Copy constructor used by with expressions. Any new property must also be copied here, or
    /// copies silently drop its value.
    /// </summary>
    protected EndpointHealth(EndpointHealth original)
    {
        Href = original.Href;
        Healthy = original.Healthy;
    }

    /// <summary>
    ///     The url of the endpoint used in the stream
    /// </summary>
    public Uri Href { get; set; }

    /// <summary>
    ///     Indicates if the endpoint was functional and usable for streaming audio.
    /// </summary>
    public bool Healthy { get; set; }
}
