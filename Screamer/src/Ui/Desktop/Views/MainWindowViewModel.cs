/*
 * Main window view model that holds the child view models for the bars, tabs, menu and quick
 * search, and sends keyboard shortcuts and dropped text to the audio, favorite, stream, tab and
 * window models. Each update message from the window model copies its title into WindowTitle. A
 * one-second timer keeps copying it while the latest state-changed message reports an active
 * context. The parameterless constructor uses designer models and creates no timer or
 * subscription. Dispose ends the subscription and stops the timer.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Screamer.Core.Services.Streaming.Events;
using Screamer.Core.Ui.ApplicationModels.Audio;
using Screamer.Core.Ui.ApplicationModels.Favorites;
using Screamer.Core.Ui.ApplicationModels.Streaming;
using Screamer.Core.Ui.ApplicationModels.Tabs;
using Screamer.Ui.Desktop.ApplicationModels.Windowing;
using Screamer.Ui.Desktop.Views.ControlBar;
using Screamer.Ui.Desktop.Views.InformationBar;
using Screamer.Ui.Desktop.Views.NotificationBar;
using Screamer.Ui.Desktop.Views.Tabs;
using Screamer.Ui.Desktop.Windows;
using CommunityToolkit.Diagnostics;
using System.Windows.Threading;
using Screamer.Core.Models;
using Screamer.Core.Models.VolumeControl.Commands;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Ui.Desktop.Views;

public partial class MainWindowViewModel : WindowBase, IDisposable
{
    private readonly IAudioModel audioModel;
    private readonly IFavoriteModel favoriteModel;
    private readonly IStreamModel streamModel;
    private readonly ITabModel tabModel;
    private readonly IWindowModel windowModel;
    private readonly CompositeDisposable subscriptions;
    /// <summary>
    /// Created only by the full constructor and running only while the window model reports an
    /// active state.
    /// </summary>
    private readonly DispatcherTimer titleTimer;
    private readonly ILogger logger;
    private bool disposed;

    public InformationBarViewModel InformationBar { get; }

    public MenuViewModel Menu { get; }

    public NotificationBarViewModel NotificationBar { get; }

    public TabViewModel Tabs { get; }

    public ControlBarViewModel ControlBar { get; }

    public QuickSearchViewModel QuickSearch { get; }

    /// <summary>
    /// Leaves titleTimer and subscriptions null, which the null-conditional calls in Dispose allow
    /// for.
    /// </summary>
    public MainWindowViewModel()
        : base("Screamer Radio")
    {
        // Design-time instances
        audioModel = new DesignerAudioModel();
        favoriteModel = new DesignerFavoriteModel();
        streamModel = new DesignerStreamModel();
        tabModel = new DesignerTabModel();
        windowModel = new DesignerWindowModel();
        logger = NullLogger.Instance;

        InformationBar = new InformationBarViewModel();
        Menu = new MenuViewModel();
        NotificationBar = new NotificationBarViewModel();
        Tabs = new TabViewModel();
        ControlBar = new ControlBarViewModel();
        QuickSearch = new QuickSearchViewModel();
    }

    public MainWindowViewModel(
        IAudioModel audioModel,
        IFavoriteModel favoriteModel,
        IStreamModel streamModel,
        ITabModel tabModel,
        IWindowModel windowModel,
        ILogger<MainWindowViewModel> logger,
        InformationBarViewModel informationBar,
        MenuViewModel menuViewModel,
        NotificationBarViewModel notificationBar,
        TabViewModel tabs,
        ControlBarViewModel controlBar,
        QuickSearchViewModel quickSearch)
        : base("Screamer Radio")
    {
        this.audioModel = audioModel;
        this.favoriteModel = favoriteModel;
        this.streamModel = streamModel;
        this.tabModel = tabModel;
        this.windowModel = windowModel;
        this.logger = logger;

        InformationBar = informationBar;
        Menu = menuViewModel;
        NotificationBar = notificationBar;
        Tabs = tabs;
        ControlBar = controlBar;
        QuickSearch = quickSearch;

        LogConstructor();

        titleTimer = new DispatcherTimer(
            TimeSpan.FromMilliseconds(1000),
            DispatcherPriority.SystemIdle,
            (_, _) => { WindowTitle = windowModel.Title; },
            Dispatcher.CurrentDispatcher);
        // This DispatcherTimer constructor overload starts the timer at once, so it is stopped
        // here until a state-changed message reports an active context.
        titleTimer.Stop();

        // The composite owns the update subscription so that Dispose can end it.
        subscriptions = new CompositeDisposable(
            windowModel.WhenUpdated.ObserveOnSynchronizationContext().Subscribe(message => {
                // Every update message refreshes the title, whatever its type.
                WindowTitle = windowModel.Title;

                // Only state-changed messages start or stop the periodic refresh, and other
                // messages leave the timer as it is.
                if (message is StateChanged stateChanged)
                {
                    if (stateChanged.Context.IsActive())
                    {
                        // While running, each tick, 1000 ms apart at SystemIdle priority, copies
                        // the title again between update messages.
                        titleTimer.Start();
                    }
                    else
                    {
                        titleTimer.Stop();
                    }
                }
            })
        );
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The disposed flag turns every call after the first into a no-op, and with disposing false
    /// only the flag is set.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposed) return;

        if (disposing)
        {
            subscriptions?.Dispose();
            titleTimer?.Stop();
        }

        disposed = true;
    }

    public void KeyDown(KeyEventArgs eventArgs)
    {
        Guard.IsNotNull(eventArgs);

        // Modifiers must equal Control alone, so Ctrl+Shift+F1 falls to the second switch and
        // opens the Stations tab.
        if (Keyboard.Modifiers == ModifierKeys.Control)
        {
            switch (eventArgs.Key)
            {
                // Both the numpad plus and the period key raise the volume by the default delta,
                // and the minus and comma cases pass the same delta negated.
                case Key.Add:
                case Key.OemPeriod:
                    audioModel.ChangeVolume(ChangeVolume.DefaultDelta);
                    break;
                case Key.Subtract:
                case Key.OemComma:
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
                // F4 is shared: with Ctrl it closes the active tab, and without Ctrl it opens the
                // Welcome tab. Keys not listed do nothing, and Handled is not set in either
                // switch.
                case Key.F4:
                case Key.W:
                    tabModel.CloseActiveTab();
                    break;
            }
        }
        else
        {
            switch (eventArgs.Key)
            {
                case Key.F1:
                    // Each F key builds a new Tab of its type for ShowTab.
                    tabModel.ShowTab(new Tab(TabType.Stations));
                    break;
                case Key.F2:
                    tabModel.ShowTab(new Tab(TabType.Settings));
                    break;
                case Key.F3:
                    tabModel.ShowTab(new Tab(TabType.Log));
                    break;
                case Key.F4:
                    tabModel.ShowTab(new Tab(TabType.Welcome));
                    break;
            }
        }
    }

    public void Drop(DragEventArgs args)
    {
        Guard.IsNotNull(args);

        if ((args.Data?.GetDataPresent(DataFormats.StringFormat) ?? false) &&
            Uri.TryCreate(((string)args.Data.GetData(DataFormats.StringFormat)).Trim().Split('\n').FirstOrDefault(), UriKind.Absolute, out Uri url))
        {
            streamModel.ConnectToUrl(url);
        }
    }

    /// <summary>
    /// The LoggerMessage attribute supplies this method's body, which logs "ctor" at Trace level
    /// with event id 0 through the logger field.
    /// </summary>
    [LoggerMessage(0, LogLevel.Trace, "ctor")]
    private partial void LogConstructor();
}
