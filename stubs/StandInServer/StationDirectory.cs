// Stand-in for the outside servers (station directory, presets, image search, radio streams,
// log sink, upgrade feed), written from the program's callers.
// The station directory API as Screamer.Core's StationApi and ApiStationProvider read it.
using System.Text.Json;

namespace StandInServer;

public sealed record StationLinks(string Application, string Page, string Website);

public sealed record StationEndpoint(string Href);

/// <summary>One station as the API sends it; URLs hold "{base}" until a reply is written.</summary>
public sealed record ApiStation(
    string Href,
    string Id,
    string Title,
    DateTime Updated,
    DateTime? Deleted,
    StationLinks Links,
    IReadOnlyList<string> Tags,
    IReadOnlyList<StationEndpoint> Endpoints);

public sealed record StationsResponse(IReadOnlyList<ApiStation> Stations);

/// <summary>
/// data/stations.json holds a "snapshot" (the published full list, with fixed old dates) and
/// "changes" made after it: each change gets the server's start time as its updated date (and
/// as its deleted date where it has one). So a full update gets the snapshot, and a delta update
/// asked afterwards for anything updated since yesterday gets the changes.
/// </summary>
public sealed class StationDirectory
{
    private sealed record StationsFile(List<ApiStation> Snapshot, List<ApiStation> Changes);

    private readonly IReadOnlyList<ApiStation> _snapshot;
    private readonly IReadOnlyList<ApiStation> _current;

    public StationDirectory(string path, DateTime changedAt)
    {
        var file = JsonSerializer.Deserialize<StationsFile>(File.ReadAllText(path), StandInApp.JsonOptions)
            ?? throw new InvalidDataException(path);
        var changes = file.Changes.Select(s => s with
        {
            Updated = changedAt,
            Deleted = s.Deleted is null ? null : changedAt,
        });

        _snapshot = file.Snapshot;
        // Current state: the snapshot with the changes laid over it, by id.
        var byId = new Dictionary<string, ApiStation>();
        foreach (var station in file.Snapshot.Concat(changes))
        {
            byId[station.Id] = station;
        }

        _current = byId.Values.ToArray();
    }

    /// <summary>GET /api/stations: the snapshot, without deleted stations.</summary>
    public StationsResponse All() => new(_snapshot.Where(s => s.Deleted is null).ToArray());

    /// <summary>GET /api/stations/latest: the three newest current stations, newest first.</summary>
    public StationsResponse Latest() =>
        new(_current.Where(s => s.Deleted is null).OrderByDescending(s => s.Updated).Take(3).ToArray());

    /// <summary>GET /api/stations?updatedSince=: current stations updated after since, deleted ones too.</summary>
    public StationsResponse UpdatedSince(DateTime since) =>
        new(_current.Where(s => s.Updated > since).OrderBy(s => s.Updated).ToArray());
}
