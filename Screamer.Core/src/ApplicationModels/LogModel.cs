/*
 * Turns streaming events into log messages: connection starts, session state transitions, and
 * changes of session title and track title. Handle(ConnectingToStation) clears the remembered
 * title and track and forwards the event to the connecting subject. Handle(StateChanged) maps the
 * previous and new session state to a message type, and on a Connecting-to-Active move it also
 * logs the title and the track. SessionUpdated and TrackUpdated use the same title and track
 * helpers, which ignore contexts that are not the latest or not Active and drop repeats of the
 * last logged text. lastSessionState is carried across calls, so transitions are only detected
 * correctly when state events arrive in order.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Screamer.Core.Messages.Events;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Streaming.Events;

namespace Screamer.Core.ApplicationModels
{
    /// <summary>Provides log messages.</summary>
    public sealed class LogModel : ILogModel, IObserve<ConnectingToStation>,
        IObserve<StateChanged>, IObserve<SessionUpdated>, IObserve<TrackUpdated>
    {
        private readonly IDisposable subscription;

        /// <summary>
        /// Relays each ConnectingToStation event as it arrives, before any state change for that
        /// connection is logged.
        /// </summary>
        private readonly Subject<IStreamContextEvent> connecting = new();
        private readonly Subject<LogMessage> messages = new();

        /// <summary>
        /// Makes Dispose idempotent, so a second call does not dispose the subjects again.
        /// </summary>
        private bool isDisposed;
        /// <summary>
        /// Holds the state from the last StateChanged accepted for the latest context, and is
        /// compared with the new state to pick the transition message; it starts at the enum's
        /// default value.
        /// </summary>
        private StreamSessionState lastSessionState;
        /// <summary>
        /// Last title and track text emitted, used to suppress repeats; both are cleared when a new
        /// connection starts.
        /// </summary>
        private string lastTitle = string.Empty;
        private string lastTrackTitle = string.Empty;

        /// <inheritdoc/>
        public IObservable<IStreamContextEvent> WhenConnecting { get; }

        /// <inheritdoc/>
        public IObservable<LogMessage> WhenMessage { get; }

        /// <inheritdoc/>
        public void Dispose()
        {
            if (this.isDisposed)
            {
                return;
            }

            this.subscription.Dispose();

            this.connecting.Dispose();
            this.messages.Dispose();

            this.isDisposed = true;
        }

        /// <inheritdoc/>
        public Task Handle(ConnectingToStation message)
        {
            // Clearing these lets the first title and track of a new connection be logged even
            // when they equal the previous station's.
            this.lastTitle = string.Empty;
            this.lastTrackTitle = string.Empty;

            this.connecting.OnNext(message);

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public Task Handle(StateChanged message)
        {
            // Events for a context that is no longer the latest are ignored completely, so
            // lastSessionState never reflects a stale context.
            if (!message.Context.IsLatest)
            {
                return Task.CompletedTask;
            }

            // The switch arms are tried in order. Any move into Connecting logs the station title,
            // Connecting to Active logs Connected with the state description, and Stalled to
            // Active logs Resumed. Other moves into Active, such as Active to Active, fall through
            // to null and log nothing.
            var (latestContext, previousState, currentState) =
                (message.Context, this.lastSessionState, message.Context.Session.State);

            // Log new state
            var (logMessageType, logMessage) = (previousState, currentState) switch
            {
                (_, StreamSessionState.Connecting) =>
                    (LogMessageType.Connecting, latestContext.Station.Title),
                (StreamSessionState.Connecting, StreamSessionState.Active) =>
                    (LogMessageType.Connected, latestContext.Session.StateDescription),
                (StreamSessionState.Stalled, StreamSessionState.Active) =>
                    (LogMessageType.Resumed, string.Empty),
                (_, StreamSessionState.Stalled) => (LogMessageType.Stalled, string.Empty),
                (_, StreamSessionState.Inactive) => (LogMessageType.Stopped, string.Empty),
                (_, StreamSessionState.Aborting) => (LogMessageType.Aborting, string.Empty),
                _ => ((LogMessageType?)null, string.Empty)
            };

            // Only a matched arm produces a message; a null type means the transition is silent.
            if (logMessageType is { } logType)
            {
                this.messages.OnNext(new LogMessage(latestContext, logType, logMessage));
            }

            // Once connected, log current track and title
            if (this.lastSessionState == StreamSessionState.Connecting &&
                latestContext.Session.State == StreamSessionState.Active)
            {
                // Title is logged before track, so a fresh connection produces Connected, then
                // Title, then Track; blank or repeated values are still skipped.
                this.LogCurrentTitle(latestContext);
                this.LogCurrentTrack(latestContext);
            }

            // Updated only after the checks above, because they compare against the previous
            // value.
            this.lastSessionState = latestContext.Session.State;

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public Task Handle(SessionUpdated message)
        {
            this.LogCurrentTitle(message.Context);
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public Task Handle(TrackUpdated message)
        {
            this.LogCurrentTrack(message.Context);
            return Task.CompletedTask;
        }

        private void LogCurrentTitle(StreamContext latestContext)
        {
            // Updates received while connecting or stalled are dropped. A title already present
            // when the session goes from Connecting to Active is logged through
            // Handle(StateChanged) instead.
            if (!latestContext.IsLatest || latestContext.Session.State != StreamSessionState.Active)
            {
                return;
            }

            var title = latestContext.Session.Title;
            // A blank title is skipped without changing lastTitle, so the last real title still
            // suppresses its own repeat.
            if (string.IsNullOrWhiteSpace(title) || title == this.lastTitle)
            {
                return;
            }

            this.lastTitle = title;
            this.messages.OnNext(new LogMessage(latestContext, LogMessageType.Title, title));
        }

        private void LogCurrentTrack(StreamContext latestContext)
        {
            if (!latestContext.IsLatest || latestContext.Session.State != StreamSessionState.Active)
            {
                return;
            }

            var track = latestContext.Session.Track;

            // The comparison uses DisplayTitle, so a track whose display text is unchanged is not
            // logged twice in a row.
            if (!track.HasTitle() || track.DisplayTitle == this.lastTrackTitle)
            {
                return;
            }

            this.lastTrackTitle = track.DisplayTitle;
            this.messages.OnNext(new LogMessage(latestContext, LogMessageType.Track, track.DisplayTitle));
        }

        private void LogCurrentTitle((StreamContext latestContext, Uri uri) t)
        {
            this.messages.OnNext(new LogMessage(t.latestContext, LogMessageType.URL, t.uri.OriginalString));
        }
    }
}
