/*
 * Keeps the user's favorite station ids in memory, loads them from user settings on a background
 * task at construction and writes every change back to those settings. Direct calls and dispatcher
 * messages (add, toggle, user station added or deleted) follow the same path: wait for the load,
 * check membership, replace the immutable list, save it, then publish FavoriteAdded or
 * FavoriteRemoved. StateChanged and SessionUpdated messages are only passed on to WhenUpdated
 * subscribers. Favorites joins the stored ids with the provider's current stations.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Messages.Commands;
using Screamer.Core.Messages.Events;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Stations.Models;
using Screamer.Core.Services.Stations.Providers.UserStations.Events;
using Screamer.Core.Services.Streaming.Events;
using Task = System.Threading.Tasks.Task;

namespace Screamer.Core.ApplicationModels
{
    public sealed class FavoriteModel :
        IFavoriteModel,
        IExecute<AddFavorite>,
        IExecute<ToggleFavorite>,
        IObserve<StateChanged>,
        IObserve<SessionUpdated>,
        IObserve<UserStationAdded>,
        IObserve<UserStationDeleted>,
        IDisposable
    {
        private readonly IDispatcher dispatcher;
        private readonly IStationProvider stationProvider;
        private readonly IStreamContextFactory streamContextFactory;
        private readonly ISettings<UserSettings> userSettings;
        /// <summary>
        /// Feeds WhenUpdated with both forwarded messages and this model's own favorite events.
        /// </summary>
        private readonly Subject<IEvent> subject = new Subject<IEvent>();
        private bool isDisposed;
        /// <summary>
        /// Replaced as a whole on each change, so a reader always sees a complete list.
        /// </summary>
        private ImmutableList<string> favorites = ImmutableList<string>.Empty;
        /// <summary>
        /// Every mutating method awaits this, so no change runs before the stored favorites are
        /// loaded.
        /// </summary>
        private Task initializationTask;
        private readonly IObservable<IEvent> whenUpdated;

        public FavoriteModel(IDispatcher dispatcher,
            IStationProvider stationProvider,
            IStreamContextFactory streamContextFactory,
            ISettings<UserSettings> userSettings)
        {
            this.dispatcher = dispatcher;
            this.stationProvider = stationProvider;
            this.streamContextFactory = streamContextFactory;
            this.userSettings = userSettings;

            whenUpdated = subject.AsObservable();
            initializationTask = Task.Run(async () =>
            {
                var settings = await this.userSettings.ReadAsync();

                // A null stored list is treated as no favorites.
                favorites = settings.Favorites?.ToImmutableList() ?? ImmutableList<string>.Empty;
                // Later awaits finish at once instead of holding on to the loading task.
                initializationTask = Task.CompletedTask;
            });
        }

        public IReadOnlyList<Station> Favorites
        {
            get
            {
                // ToDictionary throws if two stations share an Id.
                var stations = stationProvider.Stations.ToDictionary(station => station.Id);

                // Ids with no matching station are dropped and the rest sorted by name; for
                // example, ids [b, x, a] with stations a "Zeta" and b "Alpha" give [Alpha, Zeta].
                return favorites
                    .Where(stations.ContainsKey)
                    .Select(id => stations[id])
                    .OrderBy(station => station.Name)
                    .ToList();
            }
        }

        public IObservable<IEvent> WhenUpdated => whenUpdated;

        /// <summary>
        /// A second call returns without touching the disposed subject.
        /// </summary>
        public void Dispose()
        {
            if(isDisposed)
            {
                return;
            }

            subject.Dispose();
            isDisposed = true;
        }

        public async Task AddFavorite(string stationId)
        {
            await initializationTask;

            // An id already in the list causes no save and no event.
            if(favorites.Any(favoriteId => favoriteId == stationId))
            {
                return;
            }

            favorites = favorites.Add(stationId);
            // The whole current list is written as an array, replacing the stored one.
            userSettings.Modify(settings =>
            {
                settings.Favorites = favorites.ToArray();
            });

            await Publish(new FavoriteAdded(stationId));
        }

        public bool CanToggleFavorite(Station? station = null)
        {
            // With no station given, the station of the latest stream context is used.
            station ??= streamContextFactory.Latest.Station;

            return !station.IsEphemeral;
        }

        public bool IsFavorite(Station? station = null)
        {
            station ??= streamContextFactory.Latest.Station;

            // Reads the saved settings rather than the in-memory list, so it does not wait for
            // loading; a null stored list gives false.
            return userSettings.Value.Favorites?.Any(favorite => favorite == station.Id) ?? false;
        }

        /// <summary>
        /// Returns the new state: true when the station was added, false when it was removed or is
        /// ephemeral.
        /// </summary>
        public async Task<bool> ToggleFavorite(Station? station = null)
        {
            station ??= streamContextFactory.Latest.Station;

            if(station.IsEphemeral)
            {
                // Ephemeral stations cannot be favorited.
                return false;
            }

            // Placed after the ephemeral check so that case returns without waiting for loading.
            await initializationTask;

            if(favorites.Any(favoriteId => favoriteId == station.Id))
            {
                favorites = favorites.Remove(station.Id);
                userSettings.Modify(settings =>
                {
                    settings.Favorites = favorites.ToArray();
                });

                await Publish(new FavoriteRemoved(station.Id));

                return false;
            }

            favorites = favorites.Add(station.Id);
            userSettings.Modify(settings =>
            {
                settings.Favorites = favorites.ToArray();
            });

            await Publish(new FavoriteAdded(station.Id));

            return true;
        }

        public Task Handle(AddFavorite message)
            => AddFavorite(message.StationId);

        public Task Handle(ToggleFavorite message)
        {
            // A blank id or an id no current station has leaves favorites unchanged.
            if(string.IsNullOrWhiteSpace(message.StationId))
            {
                return Task.CompletedTask;
            }

            var station = stationProvider.Stations.FirstOrDefault(station => station.Id == message.StationId);

            if(station is null)
            {
                return Task.CompletedTask;
            }

            return ToggleFavorite(station);
        }

        public Task Handle(StateChanged message)
        {
            // Passed to local subscribers only, not published again through the dispatcher.
            subject.OnNext(message);

            return Task.CompletedTask;
        }

        public Task Handle(SessionUpdated message)
        {
            subject.OnNext(message);

            return Task.CompletedTask;
        }

        /// <summary>
        /// A station the user adds becomes a favorite unless its id is already listed.
        /// </summary>
        public async Task Handle(UserStationAdded message)
        {
            await initializationTask;

            if(favorites.Any(favoriteId => favoriteId == message.Station.Id))
            {
                return;
            }

            favorites = favorites.Add(message.Station.Id);
            userSettings.Modify(settings =>
            {
                settings.Favorites = favorites.ToArray();
            });

            await Publish(new FavoriteAdded(message.Station.Id));
        }

        public async Task Handle(UserStationDeleted message)
        {
            await initializationTask;

            // Deleting a station that was not a favorite saves and publishes nothing.
            if(!favorites.Any(favoriteId => favoriteId == message.Station.Id))
            {
                return;
            }

            favorites = favorites.Remove(message.Station.Id);
            userSettings.Modify(settings =>
            {
                settings.Favorites = favorites.ToArray();
            });

            await Publish(new FavoriteRemoved(message.Station.Id));
        }

        private Task Publish<TE>(TE message) where TE : class, IEvent
        {
            // Local subscribers are notified first; the returned task is the dispatcher's.
            subject.OnNext(message);

            return dispatcher.Publish(message);
        }
    }
}
