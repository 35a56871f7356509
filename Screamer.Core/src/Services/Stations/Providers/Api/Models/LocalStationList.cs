using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Screamer.Core.Services.Api.Models;

namespace Screamer.Core.Services.Stations.Providers.Api.Models;

/// <summary>
/// Represents a list of stations stored locally on disk in JSON format.
/// </summary>
public sealed record LocalStationList(DateTime LastUpdate, DateTime LastFullUpdate, IReadOnlyList<Station> Stations)
{
    /// <summary>
    /// Both dates are today in UTC. Callers decide whether the list is stale by its Stations count,
    /// not by these dates.
    /// </summary>
    public LocalStationList()
        : this(DateTime.UtcNow.Date, DateTime.UtcNow.Date, [])
    {
    }
    
    public LocalStationList(IEnumerable<Station> stations)
        : this(DateTime.UtcNow.Date, DateTime.UtcNow.Date, stations.ToImmutableArray())
    {
    }

    /// <summary>
    /// Creates a new <see cref="LocalStationList"/> by combining another one with new stations and setting
    /// <see cref="LastUpdate"/>.
    /// </summary>
    /// <param name="list">List to combine.</param>
    /// <param name="stations">List of stations to union.</param>
    public LocalStationList(LocalStationList list, IEnumerable<Station> stations)
        : this(DateTime.UtcNow.Date, list.LastFullUpdate, list.Stations.Union(stations).ToImmutableList())
    {
    }

    /// <summary>
    /// Checks if <see cref="LocalStationList"/> was saved by different version of the program.
    /// </summary>
    /// <returns>True if station list is from the correct version.</returns>
    public bool IsCorrectVersion()
    {
        // A negative StationUuid marks a list written in the older format, and such a list is
        // discarded on load. An empty list passes this check.
        return Stations.All(s => s.StationUuid >= 0); // First versions didn't have Station UUIDs.
    }
};
