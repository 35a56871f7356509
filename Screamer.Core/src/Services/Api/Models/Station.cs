/*
 * Holds one station definition: its identity, title, update and deletion times, links, tags and
 * reachable endpoints. The parameterless constructor gives every reference property a non-null
 * default. The protected copy constructor, which record `with` expressions call, copies
 * references, so Links, Tags and Endpoints are shared between copies rather than cloned.
 */
using Screamer.Core.Models;
using System;
using System.Collections.Generic;

namespace Screamer.Core.Services.Api.Models;

public record Station
{
    public Station()
    {
        Href = string.Empty;
        Id = string.Empty;
        Title = string.Empty;
        Links = new StationLinks();
        // Empty arrays let callers enumerate Tags and Endpoints without null checks.
        Tags = Array.Empty<string>();
        Endpoints = Array.Empty<Endpoint>();
    }

    protected Station(Station original)
    {
        Href = original.Href;
        Id = original.Id;
        Title = original.Title;
        Updated = original.Updated;
        Deleted = original.Deleted;
        Links = original.Links;
        Tags = original.Tags;
        Endpoints = original.Endpoints;
    }

    public string Href { get; set; }

    public string Id { get; set; }

    public string Title { get; set; }

    /// <summary>
    ///     When this station definition was updated.
    /// </summary>
    public DateTime Updated { get; set; }

    /// <summary>
    ///     Only set when the station definition has been deleted.
    /// </summary>
    public DateTime? Deleted { get; set; }

    public StationLinks Links { get; set; }

    public IReadOnlyList<string> Tags { get; set; }

    public IReadOnlyList<Endpoint> Endpoints { get; set; }
}
