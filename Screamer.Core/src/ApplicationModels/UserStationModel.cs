/*
 * Serves both as the UI-facing API for user-defined stations and as the dispatcher handler that
 * carries out the commands it sends. SaveStation and DeleteStation only build SaveUserStation or
 * DeleteUserStation commands and send them through the dispatcher, which routes them back to the
 * Handle methods here. Those handlers call the provider and then publish UserStationAdded or
 * UserStationDeleted. StateChanged and SessionUpdated events are pushed into a subject that
 * callers read through WhenUpdated. Dispose unregisters from the dispatcher and disposes the
 * subject.
 */
using Screamer.Core.Models;
using Screamer.Core.Messages.Commands;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Stations.Providers.UserStations.Events;
using Screamer.Core.Services.Stations.Providers.UserStations;
using Screamer.Core.Services.Stations.Providers.UserStations.Commands;
using Screamer.Core.Services.Stations.Providers.UserStations.Models;
using Screamer.Core.Services.Streaming.Events;
using System.Reactive.Subjects;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Screamer.Core.ApplicationModels
{
    public sealed class UserStationModel :
        IUserStationModel,
        IDisposable,
        IExecute<SaveUserStation>,
        IExecute<DeleteUserStation>,
        IObserve<StateChanged>,
        IObserve<SessionUpdated>
    {
        /// <summary>
        /// Registration handle returned by dispatcher.Subscribe; disposing it stops the dispatcher
        /// from routing messages to this instance.
        /// </summary>
        private readonly IDisposable _dispatcherSubscription;
        private readonly IDispatcher _dispatcher;
        private readonly IStreamContextFactory _streamContextFactory;
        private readonly UserStationProvider _userStationProvider;
        /// <summary>
        /// Fed only by the StateChanged and SessionUpdated handlers; outside code sees it only
        /// through WhenUpdated.
        /// </summary>
        private readonly Subject<IEvent> _updated;

        private bool _isDisposed;

        public UserStationModel(
            IDispatcher dispatcher,
            IStreamContextFactory streamContextFactory,
            UserStationProvider userStationProvider)
        {
            _dispatcher = dispatcher;
            _streamContextFactory = streamContextFactory;
            _userStationProvider = userStationProvider;

            _updated = new Subject<IEvent>();
            // The subject is created before subscribing, so an event delivered right after
            // registration has somewhere to go. Disposing _dispatcherSubscription unregisters
            // this handler.
            _dispatcherSubscription = dispatcher.Subscribe(this);
            // ObserveOn hands each event to the thread pool, so subscribers do not run on the
            // thread that called Handle.
            WhenUpdated = _updated.ObserveOn(System.Reactive.Concurrency.ThreadPoolScheduler.Instance);
        }

        public IObservable<IEvent> WhenUpdated { get; }

        public void Dispose()
        {
            // Repeated Dispose calls return here, so the subscription and subject are disposed at
            // most once.
            if (_isDisposed)
                return;

            _dispatcherSubscription.Dispose();
            _updated.Dispose();
            _isDisposed = true;
        }

        public bool CanEditStation(StreamContext? context = null)
        {
            // When no context is passed, the factory's latest stream context decides whether
            // editing is allowed.
            context ??= _streamContextFactory.Latest;

            return context.Station.IsEditable;
        }

        public Task DeleteStation(Station station, bool askForConfirmation)
        {
            if (askForConfirmation)
            {
                // The returned task covers only the ConfirmAction command; the delete is
                // dispatched later from the callback, and its task is neither awaited nor
                // returned.
                return _dispatcher.Execute(new ConfirmAction(
                    NotificationType.Danger,
                    $"Are you sure you want to remove \"{station.Title}\"?",
                    "Yes, remove the station",
                    "No, nevermind",
                    () =>
                    {
                        _dispatcher.Execute(new DeleteUserStation(station.Id));
                    }));
            }

            return _dispatcher.Execute(new DeleteUserStation(station.Id));
        }

        public Task SaveStation(
            string title,
            Uri? websiteUrl,
            string? categories,
            string sources)
        {
            return _dispatcher.Execute(new SaveUserStation(title, websiteUrl, categories, sources));
        }

        public Task SaveStation(
            string stationId,
            string title,
            Uri? websiteUrl,
            string? categories,
            string sources)
        {
            return _dispatcher.Execute(new SaveUserStation(stationId, title, websiteUrl, categories, sources));
        }

        public Task Handle(SaveUserStation message)
        {
            // Publishing after the save means UserStationAdded is sent only if SaveStation returns
            // without throwing.
            _userStationProvider.SaveStation(message.Station);
            _dispatcher.Publish(new UserStationAdded(message.Station));

            return Task.CompletedTask;
        }

        public Task Handle(DeleteUserStation message)
        {
            // An event is published only when the provider reports a deletion and hands back the
            // removed station; an unknown id publishes nothing.
            if (_userStationProvider.DeleteStation(message.StationId, out var station) &&
                station is not null)
            {
                _dispatcher.Publish(new UserStationDeleted(station));
            }

            return Task.CompletedTask;
        }

        public Task Handle(StateChanged message)
        {
            // The event is forwarded unchanged, so WhenUpdated subscribers must tell StateChanged
            // and SessionUpdated apart by type.
            _updated.OnNext(message);

            return Task.CompletedTask;
        }

        public Task Handle(SessionUpdated message)
        {
            _updated.OnNext(message);

            return Task.CompletedTask;
        }
    }
}
