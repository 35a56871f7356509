/*
 * Turns stream lifecycle events into a feed of log lines for the current stream. StateChanged,
 * SessionUpdated and TrackUpdated events, plus endpoint URLs from the resolver, become LogMessage
 * values on WhenMessage. ConnectingToStation events pass straight through on WhenConnecting.
 * Events whose context is not the latest are dropped, so a superseded connection never writes to
 * the log. The last session state, session title and track title are kept between calls to label
 * transitions and suppress repeats, and each ConnectingToStation clears the titles.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Endpoints;
using Screamer.Core.Services.Streaming.Events;

namespace Screamer.Core.Ui.ApplicationModels;

public record LogMessage(StreamContext Context, LogMessageType MessageType, string Message);

public sealed class LogModel : ILogModel,
                               IObserve<ConnectingToStation>,
                               IObserve<StateChanged>,
                               IObserve<SessionUpdated>,
                               IObserve<TrackUpdated>
{
    public LogModel(IEndpointResolver endpointResolver)
    {
        // Only resolutions for the latest context are logged. The subscription is held in
        // _disposable so Dispose can end it before the subjects are disposed.
        _disposable = new CompositeDisposable
        {
            endpointResolver.WhenResolvingEndpoint
                            .Where(x => x.Item1.IsLatest)
                            .Subscribe(HandleEndpointResolved)
        };

        WhenConnecting = _connectingToStation.AsObservable();
        WhenMessage    = _whenMessage.AsObservable();
    }

    public IObservable<IStreamContextEvent> WhenConnecting { get; }

    public IObservable<LogMessage> WhenMessage { get; }

    public void Dispose()
    {
        // A second call does nothing, so the subjects are disposed only once.
        if (_isDisposed) return;
        _disposable.Dispose();
        _connectingToStation.Dispose();
        _whenMessage.Dispose();
        _isDisposed = true;
    }

    public Task Handle(ConnectingToStation message)
    {
        // Clearing the remembered titles lets a new station's first title and track be logged even
        // when their text matches the previous station's.
        _lastSessionTitle = string.Empty;
        _lastTrackTitle   = string.Empty;
        _connectingToStation.OnNext(message);
        return Task.CompletedTask;
    }

    public Task Handle(StateChanged message)
    {
        if (!message.Context
                    .IsLatest)
        {
            return Task.CompletedTask;
        }

        // Arms are tried in order. Connecting always logs the station title, whatever came before.
        // Active logs only after Connecting (Connected) or after Stalled (Resumed). For example,
        // Stalled then Active gives Resumed with an empty description, while Active after any
        // other state matches no arm and logs nothing.
        var context = message.Context;
        (LogMessageType? type, string description) = (_lastState, context.Session.State) switch
        {
            { Item2: StreamSessionState.Connecting }                                            => (LogMessageType.Connecting, context.Station.Title),
            { _lastState: StreamSessionState.Connecting, Item2: StreamSessionState.Active } => (LogMessageType.Connected, context.Session.StateDescription),
            { _lastState: StreamSessionState.Stalled, Item2: StreamSessionState.Active }    => (LogMessageType.Resumed, string.Empty),
            { Item2: StreamSessionState.Stalled }                                               => (LogMessageType.Stalled, string.Empty),
            { Item2: StreamSessionState.Inactive }                                               => (LogMessageType.Stopped, string.Empty),
            { Item2: StreamSessionState.Aborting }                                              => (LogMessageType.Aborting, string.Empty),
            _                                                                                   => ((LogMessageType?)null, string.Empty)
        };

        if (type is not null)
        {
            _whenMessage.OnNext(new LogMessage(message.Context, type.Value, description));
        }

        // The report methods drop title and track updates that arrive before the session is
        // Active. This catches them up on the Connecting-to-Active transition, right after the
        // Connected line.
        if (_lastState == StreamSessionState.Connecting && context.Session.State == StreamSessionState.Active)
        {
            ReportSessionTitle(context);
            ReportTrack(context);
        }

        // This is stored last because the checks above need the previous state.
        _lastState = context.Session.State;

        return Task.CompletedTask;
    }

    public Task Handle(SessionUpdated message)
    {
        ReportSessionTitle(message.Context);

        return Task.CompletedTask;
    }

    public Task Handle(TrackUpdated message)
    {
        ReportTrack(message.Context);

        return Task.CompletedTask;
    }

    private void ReportSessionTitle(StreamContext context)
    {
        if (!context.IsLatest || context.Session.State != StreamSessionState.Active)
        {
            return;
        }

        var sessionTitle = context.Session.Title;

        // A blank title, or a repeat of the last logged title, produces no line.
        if (string.IsNullOrWhiteSpace(sessionTitle) || sessionTitle == _lastSessionTitle)
        {
            return;
        }

        _lastSessionTitle = sessionTitle;
        _whenMessage.OnNext(new LogMessage(context, LogMessageType.Title, sessionTitle));
    }

    private void ReportTrack(StreamContext context)
    {
        if (!context.IsLatest || context.Session.State != StreamSessionState.Active)
        {
            return;
        }

        var track = context.Session.Track;

        // Repeats are detected by DisplayTitle, so the same track reported twice is logged once.
        if (!track.HasTitle() || track.DisplayTitle == _lastTrackTitle)
        {
            return;
        }

        _lastTrackTitle = track.DisplayTitle;
        _whenMessage.OnNext(new LogMessage(context, LogMessageType.Track, track.DisplayTitle));
    }

    private void HandleEndpointResolved((StreamContext, Uri) messageParameter)
    {
        // The URI is logged as its OriginalString, the text it was created from.
        _whenMessage.OnNext(new LogMessage(messageParameter.Item1, LogMessageType.URL, messageParameter.Item2.OriginalString));
    }

    private readonly CompositeDisposable         _disposable;
    private readonly Subject<IStreamContextEvent> _connectingToStation = new();
    private readonly Subject<LogMessage>         _whenMessage        = new();

    private bool               _isDisposed;
    private string             _lastSessionTitle = string.Empty;
    private string             _lastTrackTitle   = string.Empty;
    private StreamSessionState _lastState;
}
