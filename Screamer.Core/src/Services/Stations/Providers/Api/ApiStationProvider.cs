/*
 * Keeps a list of stations from an API, cached in the local file "StationList.json", and publishes
 * it as Station objects along with an observable that fires each time the list is replaced. The
 * constructor starts a background load from the file. The Stations getter blocks on that load the
 * first time it is read, and UpdateStationsAsync awaits it before choosing between skipping, a
 * full download or a delta download. Both kinds of download write the new list back to the file
 * and republish it. _localStationList holds the on-disk form and _stations the published form.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Screamer.Core.Models;
using Screamer.Core.Services.Api;
using Screamer.Core.Services.Api.Models;
using Screamer.Core.Services.Stations.Events;
using Screamer.Core.Services.Stations.Models;
using Screamer.Core.Services.Storage;
using Screamer.Core.Services.Tasks;
using Screamer.Core.Services.Api.Models;
using Screamer.Core.Services.Stations.Providers.Api.Models;
using Screamer.Core.Services.Storage;
using Station = Screamer.Core.Models.Station;
using ApiStation = Screamer.Core.Services.Api.Models.Station;

namespace Screamer.Core.Services.Stations.Providers.Api;

public class ApiStationProvider : IUpdateableStationProvider
{
    private readonly GetStationApi _getStationApi;
    private readonly IFileReference _fileReference;

    private bool _isDisposed;
    private LocalStationList? _localStationList;
    private Task? _loadStationsTask;
    
    private readonly Subject<StationsUpdated> _whenStationsUpdated = new();
    private IReadOnlyList<Station> _stations = [];

    public ApiStationProvider(GetStationApi getStationApi, IFileProvider fileProvider, ILogger<ApiStationProvider> logger)
    {
        _getStationApi = getStationApi;
        _fileReference = fileProvider.GetFileReference("StationList.json");

        // The load task is stored so that both Stations and UpdateStationsAsync can wait on it
        // before reading or replacing the list.
        _loadStationsTask = SafeTask.Run(InitializeStationsAsync, logger);
    }

    public IObservable<StationsUpdated> WhenStationsUpdated => _whenStationsUpdated.AsObservable();
    public IReadOnlyList<Station> Stations
    {
        get
        {
            // Complete the stations load task if it's the first time this property is accessed.
            if (_loadStationsTask != null)
            {
                // Blocks the caller synchronously until the file has been read.
                _loadStationsTask?.ConfigureAwait(false).GetAwaiter().GetResult();
                // Clearing the task lets later reads return at once; only this getter clears it.
                _loadStationsTask = null;
            }
            return _stations;
        }
    }
    
    /// <summary>
    /// Checks if it needs to update, and does if needed.
    /// </summary>
    public async Task<StationUpdateResult> UpdateStationsAsync(bool requestedByUser)
    {
        // Waits for the initial load, so it cannot replace the list of an update that finished
        // first; the fallback covers a list that is still unassigned.
        await (_loadStationsTask ?? Task.CompletedTask);
        // Covers the case where the initial load left the list unassigned.
        _localStationList ??= await LoadStations();

        // Don't update if not needed.
        if (!requestedByUser && _localStationList.LastUpdate >= DateTime.UtcNow.Date)
        {
            // LastUpdate holds the UTC date of the last check, so once it equals today's date,
            // automatic calls stop here until the next day.
            return StationUpdateResult.AlreadyUpToDate;
        }
        
        // Do a full station update once every 5 days.
        return _localStationList.Stations.Count == 0 ||
               _localStationList.LastFullUpdate < DateTime.UtcNow.Date.AddDays(-5)
            ? await PerformFullUpdate()
            : await PerformDeltaUpdate();
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Loads the stations from local file.
    /// </summary>
    private async Task<LocalStationList> LoadStations()
    {
        if (!_fileReference.Exists())
        {
            // A missing file yields an empty list, whose zero count forces a full update on the
            // next UpdateStationsAsync.
            return new LocalStationList();
        }

        try
        {
            var stationList = await _fileReference
                .ReadJsonAsync<LocalStationList>(ApiStationProviderContext.Default);

            // A list in which any station has a negative StationUuid is rejected and replaced by
            // an empty list.
            return stationList?.IsCorrectVersion() == true
                ? stationList
                : new LocalStationList();
        }
        catch (Exception)
        {
            // Any read or parse error is handled the same way, by starting over with an empty
            // list.
            return new LocalStationList();
        }
    }

    private async Task InitializeStationsAsync()
    {
        _localStationList = await LoadStations();
        LoadWhenStationProviderStarts(_localStationList.Stations);
    }
    
    private void LoadWhenStationProviderStarts(IReadOnlyList<ApiStation> stations)
    {
        // Each raw station is wrapped once, and the result is an immutable array, so readers keep
        // a stable snapshot.
        _stations = stations.Select(station => new Station(station)).ToImmutableArray();
        _whenStationsUpdated.OnNext(new StationsUpdated(this));
    }
    
    private async Task<StationUpdateResult> PerformFullUpdate()
    {
        var foundStations = await _getStationApi().GetAllStationsAsync();
        // A null or empty response leaves both the existing list and the file untouched.
        if (foundStations?.Stations == null || foundStations.Stations.Count == 0)
        {
            return StationUpdateResult.Failed;
        }
        // This constructor stamps both LastUpdate and LastFullUpdate with today's date, which
        // restarts the five-day cycle.
        _localStationList = new LocalStationList(foundStations.Stations);
        await _fileReference.WriteJsonAsync(ApiStationProviderContext.Default, _localStationList);
        LoadWhenStationProviderStarts(_localStationList.Stations);
        return StationUpdateResult.Updated;
    }

    private async Task<StationUpdateResult> PerformDeltaUpdate()
    {
        _localStationList ??= await LoadStations();
        // The query starts one day before the last update, so the two windows overlap.
        var foundStations = await _getStationApi()
            .GetUpdatedStationsAsync(_localStationList.LastUpdate.AddDays(-1));
        
        if (foundStations == null)
        {
            return StationUpdateResult.Failed;
        }

        // Does it have any changes?
        var currentMaxLastModified = _localStationList.Stations.Count > 0
            ? (DateTime?)_localStationList.Stations.Max(s => s.Updated)
            : null;
        var insertedMaxLastModified = foundStations.Stations.Count > 0
            ? (DateTime?)foundStations.Stations.Max(s => s.Updated)
            : null;
        // Changes are taken only when the newest Updated value in the response is later than the
        // newest stored one. An empty stored list always counts as changed, and an empty response
        // falls to the else branch.
        if (!currentMaxLastModified.HasValue || insertedMaxLastModified > currentMaxLastModified)
        {
            // Union drops duplicates by the station type's equality and keeps the previous
            // LastFullUpdate.
            _localStationList = new LocalStationList(_localStationList, foundStations.Stations);
            await _fileReference
                .WriteJsonAsync(ApiStationProviderContext.Default, _localStationList);

            LoadWhenStationProviderStarts(_localStationList.Stations);
            return StationUpdateResult.Updated;
        }
        else
        {
            // Only the date is advanced and saved, so automatic calls later the same day return
            // early without a request.
            _localStationList = _localStationList with { LastUpdate = DateTime.UtcNow.Date };
            await _fileReference
                .WriteJsonAsync(ApiStationProviderContext.Default, _localStationList);
            return StationUpdateResult.AlreadyUpToDate;
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        // Repeated calls are no-ops.
        if (_isDisposed)
        {
            return;
        }

        if (disposing)
        {
            _whenStationsUpdated.Dispose();
            _fileReference.Dispose();
        }

        _isDisposed = true;
    }
}
