/*
 * Keeps the user's favorite station IDs in memory, saves each change to the user settings, and
 * announces it both to local subscribers and through the dispatcher. The list starts empty and is
 * filled by a background read of the settings that the constructor starts. Every method that
 * changes the list awaits that read first, so the loaded values cannot overwrite a change.
 * Dispatcher commands and user-station add or delete events all go through the same add and remove
 * steps. Stream state and session events are only passed on to WhenUpdated subscribers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Streaming.Events;
using Screamer.Core.Services.Stations.Models;
using Screamer.Core.Services.Stations.Providers.UserStations.Events;
using Screamer.Core.Ui.ApplicationModels.Favorites.Commands;
using Screamer.Core.Ui.ApplicationModels.Favorites.Events;

namespace Screamer.Core.Ui.ApplicationModels.Favorites
{
    public sealed class FavoriteModel : IFavoriteModel,
        IExecute<AddFavorite>,
        IExecute<ToggleFavorite>,
        IObserve<StateChanged>,
        IObserve<SessionUpdated>,
        IObserve<UserStationAdded>,
        IObserve<UserStationDeleted>
    {
        /// <summary>
        /// Feeds WhenUpdated with both the passed-on dispatcher events and the favorite changes
        /// raised here.
        /// </summary>
        private readonly Subject<IEvent> eventSubject = new();
        private readonly IDispatcher dispatcher;
        private readonly IStationProvider stationProvider;
        private readonly IStreamContextFactory streamContextFactory;
        private readonly ISettings<UserSettings> settings;

        private bool isDisposed;
        /// <summary>
        /// Holds the background settings read; when that read finishes it is replaced by a
        /// completed task, so later awaits return at once.
        /// </summary>
        private Task initializeTask;
        /// <summary>
        /// Each change replaces this with a new immutable list rather than changing it in place, so
        /// code enumerating the old list is not disturbed.
        /// </summary>
        private ImmutableList<string> favoriteStationIds = ImmutableList<string>.Empty;
        private readonly IObservable<IEvent> whenUpdated;

        public FavoriteModel(
            IDispatcher dispatcher,
            IStationProvider stationProvider,
            IStreamContextFactory streamContextFactory,
            ISettings<UserSettings> userSettings)
        {
            this.dispatcher = dispatcher;
            this.stationProvider = stationProvider;
            this.streamContextFactory = streamContextFactory;
            this.settings = userSettings;

            whenUpdated = eventSubject.AsObservable<IEvent>();

            initializeTask = Task.Run(async () =>
            {
                var currentSettings = await userSettings.ReadAsync();

                // A null Favorites setting gives an empty list.
                favoriteStationIds = ImmutableList.CreateRange(
                    currentSettings.Favorites ?? Enumerable.Empty<string>());

                initializeTask = Task.CompletedTask;
            });
        }

        public IReadOnlyList<Station> Favorites
        {
            get
            {
                // Built again on every read, so it reflects the provider's current stations;
                // ToDictionary throws if two stations share an Id.
                var stationByIdLookup = stationProvider.Stations.ToDictionary(
                    station => station.Id);

                // IDs with no matching station are dropped, and the result is sorted by title, not
                // by the order of adding; for example, IDs ["b", "x"] with only station "b" known
                // give just station "b".
                return favoriteStationIds
                    .Where(stationByIdLookup.ContainsKey)
                    .Select(stationId => stationByIdLookup[stationId])
                    .OrderBy(station => station.Title)
                    .ToList();
            }
        }

        public IObservable<IEvent> WhenUpdated => whenUpdated;

        public void Dispose()
        {
            if (isDisposed)
            {
                return;
            }

            eventSubject.Dispose();
            isDisposed = true;
        }

        public async Task AddFavorite(string stationId)
        {
            await initializeTask;

            // Adding an ID that is already present does nothing: no settings write and no event.
            if (favoriteStationIds.Any(current => current == stationId)) {
                return;
            }

            favoriteStationIds = favoriteStationIds.Add(stationId);
            settings.Modify(settings => settings.Favorites = favoriteStationIds);
            await PublishLocalEvent(new FavoriteAdded(stationId));
        }

        public bool CanToggleFavorite(Station station = null)
        {
            // Without an argument, the station of the latest stream context is used.
            station ??= streamContextFactory.Latest.Station;
            return !station.IsEphemeral;
        }

        public bool IsFavorite(Station station = null)
        {
            station ??= streamContextFactory.Latest.Station;
            // Reads the saved settings rather than the in-memory list, so it does not wait for the
            // background read.
            return settings.Value.Favorites?.Any(current => current == station.Id) ?? false;
        }

        /// <summary>
        /// Returns true when the station became a favorite, and false when it was removed or is
        /// ephemeral and cannot be a favorite.
        /// </summary>
        public async Task<bool> ToggleFavorite(Station station = null)
        {
            station ??= streamContextFactory.Latest.Station;

            // Ephemeral stations are turned away before the wait for the background read, so there
            // is no settings write and no event.
            if (station.IsEphemeral)
            {
                return false;
            }

            await initializeTask;

            if (favoriteStationIds.Any(currentStationId => currentStationId == station.Id))
            {
                // The field is reassigned inside the lambda passed to Modify, so the same new list
                // goes into both the field and the settings object.
                settings.Modify(settings => settings.Favorites = favoriteStationIds = favoriteStationIds.Remove(station.Id));
                await PublishLocalEvent(new FavoriteRemoved(station.Id));
                return false;
            }

            settings.Modify(settings => settings.Favorites = favoriteStationIds = favoriteStationIds.Add(station.Id));
            await PublishLocalEvent(new FavoriteAdded(station.Id));
            return true;
        }

        public Task Handle(AddFavorite message)
        {
            return AddFavorite(message.StationId);
        }

        public Task Handle(ToggleFavorite message)
        {
            // Blank IDs, and IDs that match no current station, are ignored without error.
            if (string.IsNullOrWhiteSpace(message.StationId))
            {
                return Task.CompletedTask;
            }

            var station = stationProvider.Stations.FirstOrDefault(
                station => station.Id == message.StationId);

            if (station is null)
            {
                return Task.CompletedTask;
            }

            return ToggleFavorite(station);
        }

        public Task Handle(StateChanged message)
        {
            eventSubject.OnNext(message);
            return Task.CompletedTask;
        }

        public Task Handle(SessionUpdated message)
        {
            eventSubject.OnNext(message);
            return Task.CompletedTask;
        }

        /// <summary>
        /// A newly added user station becomes a favorite automatically unless it already is one.
        /// </summary>
        public async Task Handle(UserStationAdded message)
        {
            await initializeTask;

            if (favoriteStationIds.Any(current => current == message.Station.Id))
            {
                return;
            }

            settings.Modify(settings => settings.Favorites = favoriteStationIds = favoriteStationIds.Add(message.Station.Id));
            await PublishLocalEvent(new FavoriteAdded(message.Station.Id));
        }

        public async Task Handle(UserStationDeleted message)
        {
            await initializeTask;

            // Only an ID already in the list is removed and announced.
            if (!favoriteStationIds.Any(currentStationId => currentStationId == message.Station.Id))
            {
                return;
            }

            settings.Modify(settings => settings.Favorites = favoriteStationIds = favoriteStationIds.Remove(message.Station.Id));
            await PublishLocalEvent(new FavoriteRemoved(message.Station.Id));
        }

        /// <summary>
        /// Local subscribers are told first, before the dispatcher publish starts; the task
        /// returned is the dispatcher's publish.
        /// </summary>
        private Task PublishLocalEvent<TE>(TE message) where TE : class, IEvent
        {
            eventSubject.OnNext(message);
            return dispatcher.Publish(message);
        }
    }
}
