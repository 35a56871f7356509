/*
 * Exchanges messages with other processes over a TinyIpc message bus. Each payload is a UTF-8 JSON
 * string array whose first element names its kind: "ping", "pong" or "systemMessage". ExecuteAsync
 * runs as a hosted background service, reading the bus until stopping and passing each payload to
 * MessageReceived. Ping publishes this instance's id, waits half a second and counts the pongs
 * carrying that id. BroadcastResourceUrl uses that count to decide whether to forward a URI, and
 * received system messages are handed to the in-process dispatcher.
 */
using System.Threading;
using CommunityToolkit.Diagnostics;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Screamer.Core.Messages.Commands;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.Models;
using Screamer.Core.Services.InterProcess;
using System;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using TinyIpc.DependencyInjection;
using TinyIpc.Messaging;

namespace Screamer.Ui.Desktop.Services.InterProcess;

public sealed partial class InterProcessMessageHub : BackgroundService, ISystemMessaging
{
    /// <summary>
    /// Identifies this process on the bus so pong replies can be matched to the ping that asked for
    /// them.
    /// </summary>
    private readonly Guid instanceId = Guid.NewGuid();

    private readonly GetDispatcher getDispatcher;
    private readonly ITinyIpcFactory tinyIpcFactory;
    private readonly ISystemMessageSerializer messageSerializer;
    private readonly ILogger logger;

    private readonly object tinyIpcLock = new();
    /// <summary>
    /// Reset by Ping and incremented from MessageReceived with Interlocked, since replies are
    /// handled on the background loop.
    /// </summary>
    private int pingReplies;
    private ITinyIpcInstance? tinyIpcInstance;

    private ITinyMessageBus MessageBus
    {
        get
        {
            // Double-checked locking: the unlocked test skips the lock once the instance exists,
            // and ??= inside the lock keeps two threads from both creating one.
            if (tinyIpcInstance is null)
            {
                lock (tinyIpcLock)
                {
                    tinyIpcInstance ??= tinyIpcFactory.CreateInstance();
                }
            }

            return tinyIpcInstance.MessageBus;
        }
    }

    public InterProcessMessageHub(
        GetDispatcher getDispatcher,
        ITinyIpcFactory tinyIpcFactory,
        ISystemMessageSerializer messageSerializer,
        ILogger<InterProcessMessageHub> logger)
    {
        this.getDispatcher = getDispatcher;
        this.tinyIpcFactory = tinyIpcFactory;
        this.messageSerializer = messageSerializer;
        this.logger = logger;
    }

    public override void Dispose()
    {
        base.Dispose();

        tinyIpcInstance?.Dispose();
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Each payload is handled to completion before the next one is read, so handlers run one
        // at a time.
        await foreach (var payload in MessageBus.SubscribeAsync(stoppingToken))
        {
            await MessageReceived(payload.ToArray());
        }
    }

    public Task BroadcastMessage(SystemMessage message)
    {
        Guard.IsNotNull(message);

        var messageString = messageSerializer.Serialize(message);
        if (messageString is not null)
        {
            return PublishMessage(["systemMessage", messageString]);
        }

        return Task.CompletedTask;
    }

    public async Task<int> Ping()
    {
        pingReplies = 0;

        await PublishMessage(["ping", instanceId.ToString()]);

        // The count is read after a fixed 500 ms wait, and pongs arriving later are not counted.
        await Task.Delay(500);

        return pingReplies;
    }

    private async Task PublishMessage(string[] message)
    {
        // Uses the source-generated InterProcessContext, the same one MessageReceived reads with,
        // so both sides must keep the string-array shape.
        var messageAsBytes = JsonSerializer.SerializeToUtf8Bytes(message, typeof(string[]), InterProcessContext.Default);

        if (messageAsBytes == null || messageAsBytes.Length == 0)
        {
            return;
        }

        LogPublishMessage(Encoding.UTF8.GetString(messageAsBytes));

        await MessageBus.PublishAsync(messageAsBytes);
    }

    private async Task MessageReceived(byte[] payload)
    {
        var messageText = Encoding.UTF8.GetString(payload);

        LogMessageReceived(messageText);

        try
        {
            // Payloads that are not a string array of at least two elements, or whose kind is
            // blank, are dropped. Malformed JSON throws and lands in the catch below.
            if (JsonSerializer.Deserialize(payload, typeof(string[]), InterProcessContext.Default) is not string[] { Length: >= 2 } message ||
                string.IsNullOrWhiteSpace(message[0]))
            {
                return;
            }

            switch (message[0])
            {
                case "ping":
                {
                    // The reply echoes the asker's id and adds this instance's id, for example
                    // ["pong", askerId, ownId].
                    await PublishMessage(["pong", message[1], instanceId.ToString()]);
                    break;
                }
                case "pong":
                {
                    // Only pongs answering this instance's own ping raise the count.
                    if (message[1] == instanceId.ToString())
                    {
                        Interlocked.Increment(ref pingReplies);
                    }
                    break;
                }
                case "systemMessage":
                {
                    // Deserialize may return null, which HandleSystemMessage ignores.
                    await HandleSystemMessage(messageSerializer.Deserialize<SystemMessage>(message[1]));
                    break;
                }
            }
        }
        catch (Exception exception)
        {
            LogHandlerError(exception, messageText);
        }
    }

    private Task HandleSystemMessage(SystemMessage? message)
    {
        if (message is null)
        {
            return Task.CompletedTask;
        }

        // Received commands are dispatched with Broadcast set to InProcess. The System value the
        // sender set is not passed on.
        var messageWithoutBroadcast = message with { Broadcast = Broadcast.InProcess };

        // Only HandleResourceUri and RestoreRunningInstance are dispatched, and any other system
        // message completes without action.
        return messageWithoutBroadcast switch
        {
            HandleResourceUri handleResourceUri => getDispatcher().Execute(handleResourceUri),
            RestoreRunningInstance restoreRunningInstance => getDispatcher().Execute(restoreRunningInstance),
            _ => Task.CompletedTask
        };
    }

    public async Task<bool> BroadcastResourceUrl(Uri resourceUri, bool singleInstanceActive)
    {
        try
        {
            // When singleInstanceActive is true the ping is skipped. Otherwise exactly one reply
            // counts as another instance running, so zero replies or two replies both return
            // false.
            bool isOtherInstanceRunning = singleInstanceActive || await Ping() == 1;

            if (isOtherInstanceRunning)
            {
                // The sender marks the message System, and the receiver replaces that with
                // InProcess before dispatching.
                await BroadcastMessage(new HandleResourceUri { Uri = resourceUri, Broadcast = Broadcast.System });

                return true;
            }
        }
        catch (Exception exception)
        {
            // Any failure is logged and the method returns false, the same as when no other
            // instance answered.
            LogHandleUrlError(exception, resourceUri);
        }

        return false;
    }

    [LoggerMessage(0, LogLevel.Information, "PublishMessage {payload}")]
    private partial void LogPublishMessage(string payload);

    [LoggerMessage(1, LogLevel.Information, "MessageReceived {payload}")]
    private partial void LogMessageReceived(string payload);

    [LoggerMessage(2, LogLevel.Warning, "Failed handling received message {payload}")]
    private partial void LogHandlerError(Exception exception, string payload);

    [LoggerMessage(3, LogLevel.Warning, "An error occured while handling url {url}")]
    private partial void LogHandleUrlError(Exception exception, Uri url);
}
