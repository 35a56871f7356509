/*
 * Turns the UI's save and delete requests for user stations into dispatcher commands, and handles
 * those same commands by changing the user-station provider and publishing added or deleted
 * events. It also handles StateChanged and SessionUpdated messages by pushing them into a subject,
 * which subscribers see through WhenUpdated. The subject lives until Dispose, so events pushed
 * after disposal have no subscribers to reach.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using CommunityToolkit.Diagnostics;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.Stations.Providers.UserStations;
using Screamer.Core.Services.Stations.Providers.UserStations.Events;
using Screamer.Core.Services.Streaming.Events;
using Screamer.Core.Ui.ApplicationModels.Notifications;
using Screamer.Core.Ui.ApplicationModels.Notifications.Commands;
using Screamer.Core.Ui.ApplicationModels.UserStations.Commands;

namespace Screamer.Core.Ui.ApplicationModels.UserStations;

public sealed class UserStationModel
    : IUserStationModel, IExecute<SaveUserStation>, IExecute<DeleteUserStation>,
        IObserve<StateChanged>, IObserve<SessionUpdated>
{
    private readonly CompositeDisposable _disposable;
    private readonly IDispatcher _dispatcher;
    private readonly IStreamContextFactory _streamContextFactory;
    private readonly UserStationProvider _userStationProvider;
    /// <summary>
    /// Fed by both Handle(StateChanged) and Handle(SessionUpdated), so one stream carries both
    /// kinds of event.
    /// </summary>
    private readonly Subject<IEvent> _whenUpdated;
    private bool _disposed;

    public UserStationModel(IDispatcher dispatcher, IStreamContextFactory streamContextFactory, UserStationProvider userStationProvider)
    {
        _dispatcher = dispatcher;
        _streamContextFactory = streamContextFactory;
        _userStationProvider = userStationProvider;
        _whenUpdated = new Subject<IEvent>();
        _disposable = new CompositeDisposable();
        // Subscribers are called on the thread pool, never on the dispatcher's thread.
        WhenUpdated = _whenUpdated.ObserveOn(ThreadPoolScheduler.Instance);
    }

    public IObservable<IEvent> WhenUpdated { get; }

    public void Dispose()
    {
        // A second Dispose call returns early here, so the subject is not disposed twice.
        if (_disposed)
        {
            return;
        }

        _disposable.Dispose();
        _whenUpdated.Dispose();

        _disposed = true;
    }

    /// <summary>
    /// With no context given, the factory's Latest context is used; the answer is only that
    /// context's station IsEditable flag.
    /// </summary>
    public bool CanEditStation(StreamContext? context = null)
    {
        context ??= _streamContextFactory.Latest;

        return context.Station.IsEditable;
    }

    /// <summary>
    /// With confirmation, the returned task belongs to executing the ConfirmAction, and the delete
    /// command is dispatched only from its callback, so the task can finish before any deletion.
    /// Without confirmation, the delete command is dispatched at once.
    /// </summary>
    public Task DeleteStation(Station station, bool askForConfirmation)
    {
        if (askForConfirmation)
        {
            return _dispatcher.Execute(
                new ConfirmAction(
                    NotificationType.Danger,
                    $"Do you want to delete the '{station.Title}' station?",
                    "I'm sure, delete it.",
                    "Cancel at all!",
                    () => _dispatcher.Execute(new DeleteUserStation(station.Id))));
        }

        return _dispatcher.Execute(new DeleteUserStation(station.Id));
    }

    /// <summary>
    /// Both SaveStation overloads only build and dispatch a SaveUserStation command; the provider
    /// is written later, in Handle(SaveUserStation).
    /// </summary>
    public Task SaveStation(
        string title,
        Uri websiteUrl,
        string categories,
        string sources)
    {
        return _dispatcher.Execute(new SaveUserStation(title, websiteUrl, categories, sources));
    }

    public Task SaveStation(
        string stationId,
        string title,
        Uri websiteUrl,
        string categories,
        string sources)
    {
        return _dispatcher.Execute(new SaveUserStation(stationId, title, websiteUrl, categories, sources));
    }

    /// <summary>
    /// UserStationAdded is published after every save, for commands from either SaveStation
    /// overload.
    /// </summary>
    public Task Handle(SaveUserStation message)
    {
        _userStationProvider.SaveStation(message.Station);
        
        _dispatcher.Publish(new UserStationAdded(message.Station));

        return Task.CompletedTask;
    }

    public Task Handle(DeleteUserStation message)
    {
        // Nothing is published when the provider reports no deletion or gives back no station, for
        // example for an unknown id.
        if (_userStationProvider.DeleteStation(message.StationId, out var station) && station is not null)
        {
            _dispatcher.Publish(new UserStationDeleted(station));
        }

        return Task.CompletedTask;
    }

    public Task Handle(StateChanged message)
    {
        // Handled messages reach subscribers through WhenUpdated, on the thread pool.
        _whenUpdated.OnNext(message);
        return Task.CompletedTask;
    }

    public Task Handle(SessionUpdated message)
    {
        _whenUpdated.OnNext(message);
        return Task.CompletedTask;
    }
}
