using System;

namespace Screamer.Core.Services.Api.Models;

/// <summary>
///     An <seealso cref="Endpoint" /> represents a URL that is reachable given the credentials
///     provided to the StationTapServer.
/// </summary>
public record Endpoint
{
    /// <summary>
    /// Fresh instances get a placeholder Href that callers are expected to replace.
    /// </summary>
    public Endpoint()
    {
        Href = new Uri("about:blank");
    }

    /// <summary>
    /// Copy constructor used by with expressions; the copy shares the original's Href instance.
    /// </summary>
    protected Endpoint(Endpoint original)
    {
        Href = original.Href;
    }

    /// <summary>
    ///     kind of a HATEOAS url. Relevant endpoints are made available to the server for further
    ///     querying based on the user's context.
    /// </summary>
    public Uri Href { get; set; }
}
