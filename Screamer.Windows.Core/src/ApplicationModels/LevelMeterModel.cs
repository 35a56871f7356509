/*
 * Decides whether a level meter should be drawn and reads the current channel levels from a stream
 * context. Workspace and window messages set two flags, and each relevant message is re-published
 * through one subject so that subscribers can re-read VisualizationActive. VisualizationActive
 * combines those flags with the user's visualization frequency and whether the latest stream
 * context is playing. Stream state messages are forwarded only for the latest context.
 */
using System;
using System.Threading.Tasks;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Settings;
using System.Reactive.Subjects;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.Streaming.Events;
using Screamer.Windows.Core.Messages.Events;

namespace Screamer.Windows.Core.ApplicationModels;

public sealed class LevelMeterModel : ILevelMeterModel, IDisposable,
    IObserve<StateChanged>, IObserve<WorkspaceStateChange>, IObserve<WindowStateChanged>
{
    private readonly IDisposable disposable;
    private readonly IStreamContextFactory streamContextFactory;
    private readonly ISettings<UserSettings> userSettings;
    private readonly Subject<IEvent> updatedSubject = new();
    private bool disposed;
    /// <summary>
    /// Both flags start false, so VisualizationActive stays false until a workspace message and a
    /// window message have each set theirs.
    /// </summary>
    private bool workspaceActive;
    private bool windowVisible;

    /// <summary>
    /// All four conditions must hold, so a frequency of zero or less turns the meter off even while
    /// playing.
    /// </summary>
    public bool VisualizationActive =>
        workspaceActive &&
        windowVisible &&
        userSettings.Value.UserInterface.VisualizationFrequency > 0 &&
        streamContextFactory.Latest.IsPlaying();

    public int VisualizationFrequency => userSettings.Value.UserInterface.VisualizationFrequency;

    public IObservable<IEvent> WhenUpdated { get; }

    /// <summary>
    /// Calls after the first do nothing.
    /// </summary>
    public void Dispose()
    {
        if (disposed)
        {
            return;
        }
            
        disposable.Dispose();
        updatedSubject.Dispose();
        disposed = true;
    }

    public bool GetCurrentLevels(ref float[] levels)
    {
        // Always reads from whichever context the factory reports as latest.
        return GetCurrentLevels(streamContextFactory.Latest, ref levels);
    }
        
    public bool GetCurrentLevels(StreamContext context, ref float[] levels)
    {
        // A context that is not playing returns false and leaves levels untouched; otherwise the
        // result and the array come from ChannelLevels.GetCurrent, which may replace the array
        // through ref.
        if (!context.IsPlaying())
        {
            return false;
        }

        return context
            .ChannelLevels
            .GetCurrent(ref levels);
    }

    public Task Handle(StateChanged message)
    {
        // Messages about contexts other than the latest are dropped, so subscribers only hear
        // about the stream the meter reads.
        if (!message.Context.IsLatest)
        {
            return Task.CompletedTask;
        }
            
        updatedSubject.OnNext(message);

        return Task.CompletedTask;
    }

    public Task Handle(WorkspaceStateChange message)
    {
        // Only Disconnected and Locked clear the flag; every other state sets it.
        workspaceActive = message.State switch
        {
            WorkspaceState.Disconnected => false,
            WorkspaceState.Locked => false,
            _ => true,
        };
        updatedSubject.OnNext(message);
        return Task.CompletedTask;
    }

    public Task Handle(WindowStateChanged message)
    {
        // A null state counts as hidden, like Minimized; any other state counts as visible.
        windowVisible = message.WindowState is not WindowStateChanged.State.Minimized and not null;
        updatedSubject.OnNext(message);
        return Task.CompletedTask;
    }
}
