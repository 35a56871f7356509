/*
 * Decides whether the audio level meter should be drawn, and supplies the current channel levels.
 * The meter shows only when the workspace is active, the window is not minimized, the user
 * settings give a positive refresh rate and the latest stream is playing. Dispatcher messages set
 * the workspace and window flags. Each relevant message and settings change is passed on to
 * WhenUpdated, so subscribers can check VisualizationActive again.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Streaming.Events;
using Screamer.Core.Ui.Messages.Events;

namespace Screamer.Core.Ui.ApplicationModels
{
    public sealed class LevelMeterModel : ILevelMeterModel,
        IObserve<StateChanged>,
        IObserve<WorkspaceStateChange>,
        IObserve<WindowStateChanged>
    {
        /// <summary>
        /// Holds the settings subscription so that Dispose ends it.
        /// </summary>
        private readonly CompositeDisposable disposables;
        private readonly IStreamContextFactory streamContextFactory;
        private readonly ISettings<Screamer.Core.Configuration.Settings.UserSettings> settings;
        private readonly Subject<IEvent> eventSubject;

        private bool isDisposed;
        /// <summary>
        /// Both flags start false, so the meter stays off until both a workspace message and a
        /// window message have reported an active state.
        /// </summary>
        private bool isWorkspaceActive;
        private bool isWindowActive;

        private readonly IObservable<IEvent> whenUpdated;

        public LevelMeterModel(IStreamContextFactory streamContextFactory, ISettings<Screamer.Core.Configuration.Settings.UserSettings> settings)
        {
            this.streamContextFactory = streamContextFactory;
            this.settings = settings;
            eventSubject = new Subject<IEvent>();
            whenUpdated = eventSubject.AsObservable();
            // A new refresh rate is passed on, so the meter starts, stops or changes its pace.
            disposables = new CompositeDisposable(settings.WhenUpdated.Subscribe(eventSubject.OnNext));
        }

        /// <summary>
        /// A frequency of 0 turns the meter off even while a stream is playing.
        /// </summary>
        public bool VisualizationActive =>
            isWorkspaceActive
                && isWindowActive
                && settings.Value.UserInterface.VisualizationFrequency > 0
                && streamContextFactory.Latest.IsPlaying();

        public int VisualizationFrequency =>
            settings.Value.UserInterface.VisualizationFrequency;

        public IObservable<IEvent> WhenUpdated => whenUpdated;

        public void Dispose()
        {
            if (isDisposed)
            {
                return;
            }

            disposables.Dispose();
            eventSubject.Dispose();   
            isDisposed = true;
        }

        public bool GetCurrentLevels(ref float[] levels)
        {
            return GetCurrentLevels(streamContextFactory.Latest, ref levels);
        }

        /// <summary>
        /// Returns false and leaves levels untouched when the context is not playing. Otherwise the
        /// result and the array contents come from the context's channel levels; the array is
        /// passed by ref so they can replace it.
        /// </summary>
        public bool GetCurrentLevels(StreamContext context, ref float[] levels)
        {
            if (!context.IsPlaying())
            {
                return false;
            }

            return context.ChannelLevels.GetCurrent(ref levels);
        }

        public Task Handle(StateChanged message)
        {
            // Messages from stream contexts other than the latest are ignored, since the meter
            // shows only the latest stream.
            if (!message.Context.IsLatest)
            {
                return Task.CompletedTask;
            }

            eventSubject.OnNext(message);
            return Task.CompletedTask;
        }

        public Task Handle(WorkspaceStateChange message)
        {
            // Disconnected and Locked count as inactive; any other state counts as active.
            isWorkspaceActive = message.State switch
            {
                WorkspaceState.Disconnected => false,
                WorkspaceState.Locked => false,
                _ => true
            };

            eventSubject.OnNext(message);
            return Task.CompletedTask;
        }

        public Task Handle(WindowStateChanged message)
        {
            // A missing window state counts as inactive, and so does Minimized; any other value
            // counts as active.
            isWindowActive = message.WindowState.HasValue
                && message.WindowState != Messages.Events.WindowStateChanged.State.Minimized;

            eventSubject.OnNext(message);
            return Task.CompletedTask;
        }
    }
}
