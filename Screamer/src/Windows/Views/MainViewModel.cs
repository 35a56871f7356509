/*
 * Backs the main window: it exposes the child view models the window binds to, sends keyboard
 * shortcuts and dropped text to the audio, favorite, stream, tab and window models, and keeps the
 * window title in step with the window model. The injected constructor subscribes to the window
 * model's update stream on the synchronization context. Every update copies the title, and
 * state-change updates start or stop a one-second timer that keeps re-reading the title while the
 * state is active. Dispose ends that subscription and stops the timer. The parameterless
 * constructor wires designer models only and sets up neither the timer nor the subscription.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Toolkit.Diagnostics;
using Microsoft.Toolkit.Mvvm.Input;
using Screamer.Core.ApplicationModels;
using Screamer.Core.Models;
using Screamer.Core.Models.VolumeControl.Commands;
using Screamer.Core.Services.Streaming.Events;
using Screamer.Windows.Core.ApplicationModels;
using Screamer.Windows.Views.ControlBar;
using Screamer.Windows.Views.InformationBar;
using Screamer.Windows.Views.NotificationBar;
using Screamer.Windows.Views.Tabs;
using Screamer.Windows.Windows;
using ObservableExtensions = System.ObservableExtensions;
// ReSharper disable ArrangeAccessorOwnerBody

namespace Screamer.Windows.Views
{
    public partial class MainViewModel : WindowBase, IDisposable
    {
        private readonly IAudioModel             audioModel;
        private readonly IFavoriteModel          favoriteModel;
        private readonly IStreamModel            streamModel;
        private readonly ITabModel               tabModel;
        private readonly IWindowModel            windowModel;
        /// <summary>
        /// Holds the window-model subscription, and disposing it ends title updates; it is null
        /// when the parameterless constructor was used.
        /// </summary>
        private readonly IDisposable             disposables;
        /// <summary>
        /// Re-reads the title every second while the window state is active; it stays null with the
        /// designer constructor.
        /// </summary>
        private readonly DispatcherTimer         titleTimer;
        private readonly ILogger                 logger;
        /// <summary>
        /// Set by Dispose(bool) so that later calls do nothing.
        /// </summary>
        private          bool                    disposed;
        /// <summary>
        /// Child view models bound by the window; they are injected, or built fresh by the designer
        /// constructor.
        /// </summary>
        public InformationBarViewModel           InformationBar  { get; }
        public MenuViewModel                     Menu            { get; }
        public NotificationBarViewModel          NotificationBar { get; }
        public TabViewModel                      Tabs            { get; }
        public ControlBarViewModel               ControlBar      { get; }
        public QuickSearchViewModel              QuickSearch     { get; }

        /// <summary>
        /// Design-time constructor: it uses designer models, a no-op logger and new child view
        /// models, and creates no timer or subscription, so the title is never tracked.
        /// </summary>
        public MainViewModel()
            : base("Screamer Radio")
        {
            audioModel      = new DesignerAudioModel();
            favoriteModel   = new DesignerFavoriteModel();
            streamModel     = new DesignerStreamModel();
            tabModel        = new DesignerTabModel();
            windowModel     = new DesignerWindowModel();
            logger          = NullLogger.Instance;

            InformationBar  = new InformationBarViewModel();
            Menu            = new MenuViewModel();
            NotificationBar = new NotificationBarViewModel();
            Tabs            = new TabViewModel();
            ControlBar      = new ControlBarViewModel();
            QuickSearch     = new QuickSearchViewModel();
        }

        /// <summary>
        /// The attribute only silences an inspection hint that a private field could be a local
        /// variable.
        /// </summary>
        [SuppressMessage("ReSharper", "PrivateFieldCanBeConvertedToLocalVariable")]
        public MainViewModel(IAudioModel          audioModel,
                             IFavoriteModel       favoriteModel,
                             IStreamModel         streamModel,
                             ITabModel            tabModel,
                             IWindowModel         windowModel,
                             ILogger<MainViewModel> logger,
                             InformationBarViewModel     informationBar,
                             MenuViewModel               menuViewModel,
                             NotificationBarViewModel notificationBar,
                             TabViewModel                tabs,
                             ControlBarViewModel         controlBar,
                             QuickSearchViewModel        quickSearch)
            : base("Screamer Radio")
        {
            this.audioModel    = audioModel;
            this.favoriteModel = favoriteModel;
            this.streamModel   = streamModel;
            this.tabModel      = tabModel;
            this.windowModel   = windowModel;
            this.logger        = logger;

            InformationBar     = informationBar;
            Menu               = menuViewModel;
            NotificationBar    = notificationBar;
            Tabs               = tabs;
            ControlBar         = controlBar;
            QuickSearch        = quickSearch;

            LogConstructor();

            // This DispatcherTimer overload starts the timer at once, which is why it is stopped
            // right after; SystemIdle priority runs the refresh only when the dispatcher has
            // nothing more urgent, and the timer stays idle until a StateChanged message reports
            // an active context.
            titleTimer    = new DispatcherTimer(TimeSpan.FromMilliseconds(1000), DispatcherPriority.SystemIdle, (_, _) => WindowTitle = windowModel.Title, Dispatcher.CurrentDispatcher);

            // ReSharper disable once DelegateSubtraction
            titleTimer.Stop();

            // ReSharper disable once HeapView.ObjectAllocation
            disposables = new CompositeDisposable(ObservableExtensions.Subscribe(windowModel.WhenUpdated.ObserveOnSynchronizationContext(),
                                                                                 message =>
                                                                                 {
                                                                                     // Messages are observed on the synchronization
                                                                                     // context, so the title is set on the thread that
                                                                                     // built this view model; every message refreshes it,
                                                                                     // not just state changes.
                                                                                     WindowTitle = windowModel.Title;

                                                                                     // Only StateChanged messages affect the timer; any
                                                                                     // other message ends here after the title refresh.
                                                                                     if (message is not StateChanged stateChanged) return;

                                                                                     // An active context starts the one-second title
                                                                                     // refresh and any other state stops it, so the title
                                                                                     // is polled only while active.
                                                                                     if (stateChanged.Context.IsActive()) // ReSharper disable HeapView.ObjectAllocation
                                                                                         titleTimer.Start();
                                                                                     else
                                                                                     {
                                                                                         // ReSharper disable once DelegateSubtraction
                                                                                         titleTimer.Stop();
                                                                                     }
                                                                                 }));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return here, so the cleanup runs once.
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                // Null-conditional because the designer constructor leaves both the subscription
                // and the timer null.
                disposables?.Dispose();

                // ReSharper disable once DelegateSubtraction
                titleTimer?.Stop();
            }

            disposed = true;
        }

        public void KeyDown(KeyEventArgs eventArgs)
        {
            // Guard throws on a null argument before any key is read.
            Guard.IsNotNull(eventArgs, nameof(eventArgs));

            // Modifiers must equal Control exactly, so Ctrl+Shift or any other mix falls to the
            // default branch; that branch handles F1 to F4 under any modifiers, including none, so
            // Shift+F2 still shows History.
            switch (Keyboard.Modifiers)
            {
                case ModifierKeys.Control:
                {
                    switch (eventArgs.Key)
                    {
                        case Key.Add:
                        case Key.OemPeriod:
                            // Ctrl with Add or period raises the volume by
                            // ChangeVolume.DefaultDelta; the comma and Subtract keys below pass
                            // its negation, lowering it by the same step.
                            audioModel.ChangeVolume(ChangeVolume.DefaultDelta);

                            break;
                        case Key.OemComma:
                        case Key.Subtract:
                            audioModel.ChangeVolume(-ChangeVolume.DefaultDelta);

                            break;
                        case Key.F:
                            favoriteModel.ToggleFavorite(null);

                            break;
                        case Key.M:
                            audioModel.ToggleMute(null);

                            break;
                        case Key.O:
                            windowModel.ShowOpenUrl();

                            break;
                        case Key.R:
                            streamModel.Resume(null);

                            break;
                        case Key.S:
                            streamModel.StopAll();

                            break;
                        case Key.T:
                            windowModel.ToggleAlwaysOnTop();

                            break;
                        case Key.W:
                        // Ctrl+F4 closes the active tab, whereas F4 without exactly Control opens
                        // the Search tab.
                        case Key.F4:
                            tabModel.CloseActiveTab();

                            break;
                    }

                    break;
                }
                default:
                {
                    switch (eventArgs.Key)
                    {
                        case Key.F1:
                            // Each function key creates a new Tab of the matching type and asks
                            // the tab model to show it.
                            tabModel.ShowTab(new Core.ApplicationModels.Tab(TabType.Favorites));

                            break;
                        case Key.F2:
                            tabModel.ShowTab(new Core.ApplicationModels.Tab(TabType.History));

                            break;
                        case Key.F3:
                            tabModel.ShowTab(new Core.ApplicationModels.Tab(TabType.Player));

                            break;
                        case Key.F4:
                            tabModel.ShowTab(new Core.ApplicationModels.Tab(TabType.Search));

                            break;
                    }

                    break;
                }
            }
        }

        public void Drop(DragEventArgs args)
        {
            Guard.IsNotNull(args, nameof(args));

            // Only string data is used, and a null Data makes the comparison false. The text is
            // trimmed and split on newlines, and only its first line is parsed, so a drop of two
            // URLs on separate lines connects to the first one. Text that isn't an absolute URI is
            // ignored.
            if (args.Data?.GetDataPresent(DataFormats.StringFormat)  == true &&
                Uri.TryCreate(((string) args.Data.GetData(DataFormats.StringFormat)).Trim().Split('\n').FirstOrDefault(), UriKind.Absolute, out var uri))
                streamModel.ConnectToUrl(uri);
        }

        /// <summary>
        /// Source-generated Trace log with event id 0 and the message ctor; only the injected
        /// constructor calls it.
        /// </summary>
        [LoggerMessage(0, LogLevel.Trace, "ctor")]
        private partial void LogConstructor();
    }
}
