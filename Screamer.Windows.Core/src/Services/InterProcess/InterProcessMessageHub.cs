/*
 * Links running instances of the program over a named multicast bus whose channel id includes the
 * program version. Every message is a JSON string array: the first item is the action, Ping, Pong
 * or Broadcast, and the rest is its data. A Ping sends this hub's id and counts, for half a
 * second, the Pongs that carry it back. A Broadcast carries a serialized SystemMessage, which each
 * receiver sends to its own dispatcher. BroadcastResourceUrl uses Ping to decide whether to hand a
 * resource address to another instance.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Toolkit.Diagnostics;
using Screamer.Core.Configuration;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.Dispatcher.Models;
using Screamer.Core.Services.InterProcess;
using Screamer.Core.Services.Serializing;
using Screamer.Windows.Core.Messages.Commands;
using TinyIpc.Messaging;

namespace Screamer.Windows.Core.Services.InterProcess
{
    public partial class InterProcessMessageHub : IDisposable, IHostedService, ISystemMessaging
    {
        /// <summary>
        /// Sent in pings and checked in pongs, so each hub counts only replies to its own pings.
        /// </summary>
        private readonly Guid _hubId = Guid.NewGuid();

        /// <summary>
        /// Only instances built with the same version share this channel and hear each other.
        /// </summary>
        private static readonly string IpcChannelId = $"{ScreamerVersion.Version}.ipc-multicast-message-channel";
        private readonly IJsonDataSerializer _jsonData;
        private readonly ISystemMessageSerializer _messageSerializer;
        private readonly ILogger<InterProcessMessageHub> _logger;
        private readonly GetDispatcher _getDispatcher;
        private TinyMessageBus? _eventBus;
        private IDisposable? _subscriptions;
        /// <summary>
        /// Reset by Ping and raised with Interlocked from the receive path, which can run on
        /// another thread.
        /// </summary>
        private int _pingCount;
        private bool _disposed;

        public InterProcessMessageHub(
            GetDispatcher getDispatcher,
            IJsonDataSerializer jsonData,
            ISystemMessageSerializer messageSerializer,
            ILogger<InterProcessMessageHub> logger)
        {
            _getDispatcher = getDispatcher;
            _jsonData = jsonData;
            _messageSerializer = messageSerializer;
            _logger = logger;
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (_disposed) return;

            if (disposing)
            {
                _subscriptions?.Dispose();
                _eventBus?.Dispose();
            }

            _disposed = true;
        }

        /// <summary>
        /// The token only affects whether Task.Run starts the work.
        /// </summary>
        public Task StartAsync(CancellationToken cancellationToken) =>
            Task.Run(StartMessageHub, cancellationToken);

        /// <summary>
        /// Stopping leaves the bus open; only Dispose releases it.
        /// </summary>
        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

        public Task BroadcastMessage(SystemMessage message)
        {
            Guard.IsNotNull(message, "SystemMessage object");

            // A null payload means nothing is sent and the call completes.
            string? payload = _messageSerializer.Serialize(message);
            if (payload is not null)
            {
                return PublishPayload(new[] { MessageAction.Broadcast, payload });
            }
            return Task.CompletedTask;
        }

        public async Task<int> Ping() {
            // Reset before sending, so only replies that arrive after this point count.
            _pingCount = 0;

            await PublishPayload(new[] { MessageAction.Ping, _hubId.ToString() });

            // Replies that arrive after these 500 milliseconds are not counted.
            await Task.Delay(500);

            return _pingCount;
        }

        private async Task PublishPayload(string[] payload) {
            byte[] data = _jsonData.Serialize(payload, false);
            // Empty or null serialized data is not sent.
            if(data != null && data.Length != 0) {
                // The bus is created on first publish if StartAsync has not run yet.
                if(_eventBus is null) {
                    await StartAsync(default);
                }
                if (_eventBus is null) {
                    throw new InvalidOperationException("Can't PublishPayload if event bus has no instance");
                }
                // The JSON text is logged before it goes out.
                string json = Encoding.UTF8.GetString(data);
                PublishMessage(json);
                await _eventBus.PublishAsync(data);
            }
        }

        private async Task OnMessageReceived(byte[] data) {
            string json = Encoding.UTF8.GetString(data);
            MessageReceived(json);
            try {
                var parts = _jsonData.Deserialize<string[]>(data);
                // Messages with fewer than two items or a blank action are ignored, and an unknown
                // action matches no case.
                if (parts != null && parts.Length >= 2 && !string.IsNullOrWhiteSpace(parts[0])) {
                    switch (parts[0]) {
                        case MessageAction.Ping:
                            // The reply is ["Pong", id of the pinging hub, own id]; the receiver
                            // checks only the second item.
                            await PublishPayload(new string[] { MessageAction.Pong, parts[1], _hubId.ToString() });
                            break;
                        case MessageAction.Pong:
                            if (parts[1] == _hubId.ToString()) {
                                Interlocked.Increment(ref _pingCount);
                            }
                            break;
                        case MessageAction.Broadcast:
                            // A failed deserialization or dispatch is caught below and logged with
                            // the raw JSON.
                            await DispatchLocally(_messageSerializer.Deserialize<SystemMessage>(parts[1]));
                            break;
                    }
                }
            }
            catch (Exception ex) {
                FailedHandlingReceivedMessage(ex, json);
            }
        }

        private Task DispatchLocally(SystemMessage? message)
        {
            if(message is null) {
                return Task.CompletedTask;
            }

            // The copy is marked InstanceOnly whatever mode it was sent with.
            message = message with { Broadcast = Broadcast.InstanceOnly };

            // The dynamic cast picks the SendCommand or PublishEvent overload by runtime type;
            // commands are checked first, and a message that is neither is dropped.
            return message switch
            {
                ICommand command => (Task)DispatcherExtensions.SendCommand(_getDispatcher(), (dynamic)command),
                IEvent evt => (Task)DispatcherExtensions.PublishEvent(_getDispatcher(), (dynamic)evt),
                _ => Task.CompletedTask,
            };
        }

        /// <summary>
        /// Returns true when the message went out, either because singleInstanceActive is set or
        /// because exactly one hub answered the ping; otherwise, or on an exception, which is
        /// logged, it returns false.
        /// </summary>
        public async Task<bool> BroadcastResourceUrl(Uri resourceUri, bool singleInstanceActive)
        {
            try
            {
                if (singleInstanceActive || await Ping() == 1)
                {
                    await BroadcastMessage(new HandleResourceUri(resourceUri, Broadcast: Broadcast.AllInstances));
                    return true;
                }
            }
            catch (Exception e)
            {
                ErrorOccuredOnResourceUrlProcessing(e, resourceUri);
            }

            return false;
        }

        [LoggerMessage(0, LogLevel.Information, "PublishMessage {payload}")]
        private partial void PublishMessage(string payload);

        [LoggerMessage(1, LogLevel.Information, "MessageReceived {payload}")]
        private partial void MessageReceived(string payload);

        [LoggerMessage(2, LogLevel.Error, "Failed handling received message {payload}")]
        private partial void FailedHandlingReceivedMessage(Exception ex, string payload);

        [LoggerMessage(3, LogLevel.Error, "An error occured while handling url {url}")]
        private partial void ErrorOccuredOnResourceUrlProcessing(Exception ex, Uri url);

        private Task StartMessageHub()
        {
            _eventBus = new(IpcChannelId);
            // Each received event starts an OnMessageReceived task that is not awaited, so
            // messages can be handled at the same time; errors are logged inside that method.
            _subscriptions = new CompositeDisposable(
                Observable
                    .FromEventPattern<TinyMessageReceivedEventArgs>(_eventBus, nameof(TinyMessageBus.MessageReceived))
                    .Select(e => OnMessageReceived(e))
                    .Subscribe()
                );

            return Task.CompletedTask;
        }
        private Task OnMessageReceived(EventPattern<TinyMessageReceivedEventArgs> e) =>
            OnMessageReceived(e.EventArgs.Message);
    }
}
