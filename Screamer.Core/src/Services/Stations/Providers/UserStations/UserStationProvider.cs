/*
 * Keeps a user-edited list of stations in memory, loads it from a JSON file in the background when
 * constructed, and writes it back after edits. Every change goes through SetStations, which swaps
 * the immutable list, rebuilds the Station projection and raises a StationsUpdated event. A
 * throttled subscription on that event stream saves the file once edits go quiet. Dispose saves
 * synchronously if changes are still pending.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Screamer.Core.Models;
using Screamer.Core.Services.Stations.Events;
using Screamer.Core.Services.Stations.Models;
using Screamer.Core.Services.Stations.Providers.UserStations.Models;
using Screamer.Core.Services.Storage;
using Screamer.Core.Services.Tasks;

namespace Screamer.Core.Services.Stations.Providers.UserStations;

public partial class UserStationProvider : IStationProvider, IDisposable
{
    private readonly CompositeDisposable _subscriptions;

    private readonly Subject<StationsUpdated> _stationsUpdated = new();

    private readonly IFileReference _file;

    private bool _hasUnsavedChanges;

    private bool _disposed;

    private Task? _loadTask;

    private IReadOnlyList<Station> _stations = Array.Empty<Station>();

    private ImmutableList<UserStation> _userStations = ImmutableList<UserStation>.Empty;

    public UserStationProvider(
        IFileProvider fileProvider,
        ILogger<UserStationProvider> logger
    )
    {
        _file = fileProvider.GetFileReference("UserStations.json");

        // Throttle passes an update on only after 500 ms with no newer one, so three SaveStation
        // calls 100 ms apart lead to a single write about 500 ms after the last call.
        _subscriptions = new CompositeDisposable
        {
            _stationsUpdated.Throttle(TimeSpan.FromMilliseconds(500))
                .Where(ShouldSave)
                .ObserveOn(TaskPoolScheduler.Default)
                .SubscribeAsync(OnStationsUpdatedAsync)
        };

        if (_file.Exists())
        {
            _loadTask = SafeTask.Run(
                LoadAsync,
                logger,
                LogLevel.Warning,
                "Failed to load user stations."
            );
        }
    }

    public IObservable<StationsUpdated> WhenStationsUpdated =>
        _stationsUpdated.AsObservable();

    public IReadOnlyList<Station> Stations
    {
        get
        {
            // The first read waits for the pending load, so callers don't get the empty starting
            // list while the file is still being read. Clearing the field lets later reads skip
            // the wait.
            if (_loadTask is { })
            {
                _loadTask.ConfigureAwait(false).GetAwaiter().GetResult();
                _loadTask = null;
            }

            return _stations;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (_disposed)
        {
            return;
        }

        if (disposing)
        {
            _subscriptions.Dispose();
            _stationsUpdated.Dispose();

            // The throttled save subscription was disposed just above, so an edit still waiting
            // out its quiet period is written here instead.
            if (_hasUnsavedChanges)
            {
                SaveAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            }

            _file.Dispose();
        }

        _disposed = true;
    }

    public void SaveStation(UserStation station)
    {
        // Removing any entry with the same Id before adding makes this an insert-or-replace. An
        // edited station moves to the end of the list.
        var updatedStations = _userStations
            .RemoveFirst(x => x.Id == station.Id)
            .Add(station);

        SetStations(updatedStations, true);
    }

    public bool DeleteStation(
        string stationId,
        out UserStation deletedStation
    )
    {
        deletedStation = _userStations.FirstOrDefault(x => x.Id == stationId);

        if (deletedStation is null)
        {
            return false;
        }

        SetStations(
            _userStations.Remove(deletedStation),
            true
        );

        return true;
    }

    private async Task LoadAsync()
    {
        List<UserStation>? result = await _file
            .ReadJsonAsync<List<UserStation>>(UserStationProviderContext.Default);

        if (result is null)
        {
            return;
        }

        ImmutableList<UserStation> stations =
            result
                .Select(UpgradeStation)
                .ToImmutableList();

        // Passing false marks the freshly read data as saved, so the update event raised here is
        // filtered out by ShouldSave and does not trigger a write.
        SetStations(
            stations,
            false
        );
    }

    private Task SaveAsync()
    {
        // The flag is cleared before the write starts, so an edit made during the write sets it
        // again and is saved on the next throttled pass.
        _hasUnsavedChanges = false;

        return _file.WriteJsonAsync(
            UserStationProviderContext.Default,
            _userStations.ToList()
        );
    }

    private void SetStations(
        ImmutableList<UserStation> stations,
        bool hasUnsavedChanges
    )
    {
        _hasUnsavedChanges = hasUnsavedChanges;
        _userStations = stations;
        _stations = stations.Select(ToStation).ToImmutableArray();

        _stationsUpdated.OnNext(new StationsUpdated(this));
    }

    private bool ShouldSave(StationsUpdated update)
    {
        // This reads the flag when the throttled event arrives, not when it was raised, so it
        // reflects the latest edits.
        return _hasUnsavedChanges;
    }

    private Task OnStationsUpdatedAsync(StationsUpdated update)
    {
        return SaveAsync();
    }

    private Task LoadStationsAsync()
    {
        return LoadAsync();
    }
}
