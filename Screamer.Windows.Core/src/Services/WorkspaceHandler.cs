/*
 * Stops playback when the workspace is locked, provided the user has enabled that setting and the
 * latest stream is connected. The handler receives WorkspaceStateChange messages as an IObserve
 * handler, checks these conditions, stops every stream context, and then publishes a
 * StoppedPlayback event through the dispatcher so that other components can react.
 */
using System;
using System.Threading.Tasks;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Streaming.Events;
using Screamer.Windows.Core.Messages.Events;
using WorkspaceState = Screamer.Windows.Core.Messages.Events.WorkspaceState;

namespace Screamer.Windows.Core.Services;

public class WorkspaceHandler : IObserve<WorkspaceStateChange>
{
    private readonly IDispatcher dispatcher;
    private readonly IStreamContextFactory streamContextFactory;
    private readonly ISettings<UserSettings> userSettings;

    public WorkspaceHandler(
        IDispatcher dispatcher,
        IStreamContextFactory streamContextFactory,
        ISettings<UserSettings> userSettings
    )
    {
        this.dispatcher = dispatcher;
        this.streamContextFactory = streamContextFactory;
        this.userSettings = userSettings;
    }

    public async Task Handle(WorkspaceStateChange message)
    {
        // All three conditions must hold, so Unlocked, Connected and Disconnected messages are
        // ignored. Because && short-circuits, the settings and the latest stream are only read for
        // a Locked message.
        if (
            message.State is WorkspaceState.Locked
            && userSettings.Value.Playback.AutoStopWhenWorkspaceIsLocked
            && streamContextFactory.Latest.IsConnected()
        )
        {
            await streamContextFactory.Contexts.StopAllAsync();
            // The event is published only after StopAllAsync has been awaited, so observers
            // receive it once the contexts have been stopped.
            await dispatcher.Publish(new StoppedPlayback());
        }
    }
}
