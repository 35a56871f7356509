/*
 * The main window wires itself to the app's dispatcher, its settings stores and the host lifetime.
 * Construction restores stored size and position, applies always-on-top, and then subscribes to
 * dispatcher commands, settings updates, window input and state events, and Windows session
 * switches. All of these subscriptions go into one CompositeDisposable that Dispose releases. Most
 * handlers run on the UI synchronization context, and several report the resulting window state
 * back through the dispatcher as WindowStateChanged. The shuttingDown flag, set by Shutdown,
 * decides whether closing hides the window or lets it close and writes its geometry into local
 * settings.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Win32;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Extensions.ObservableExtensions;
using Screamer.Core.Models.VolumeControl.Commands;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Settings.Events;
using Screamer.Windows.Core.Configuration.Settings;
using Screamer.Windows.Core.Messages.Commands;
using Screamer.Windows.Core.Messages.Events;
using Screamer.Windows.Windows;

namespace Screamer.Windows.Views;

public partial class MainView : ScreamerWindow
{
    /// <summary>
    /// Holds every subscription made by the full constructor. It stays null under the parameterless
    /// constructor, which is why Dispose uses a null-conditional call.
    /// </summary>
    private readonly IDisposable disposables;
    private readonly ILogger logger;
    private bool disposed;
    /// <summary>
    /// Set only by Shutdown just before Close, so the Closing handler lets the close through
    /// instead of hiding the window.
    /// </summary>
    private bool shuttingDown;

    public MainView()
    {
        // With a no-op logger and no subscriptions, this instance never loads or saves settings
        // and ignores dispatcher commands.
        logger = NullLogger.Instance;
        InitializeComponent();
    }

    public MainView(IHostApplicationLifetime lifetime, IDispatcher dispatcher, ISettings<LocalAppSettings> localComputerSettings, ISettings<UserSettings> userSettings, ILogger<MainView> logger)
    {
        this.logger = logger;

        // The outer measurement times the whole setup of init, centering, geometry and config, and
        // logs it at Trace. The inner one times only InitializeComponent.
        using (logger.Measure(elapsed => LogConstructor(elapsed.TotalMilliseconds)))
        {
            using (logger.Measure(elapsed => LogInitializedComponent(elapsed.TotalMilliseconds)))
            {
                InitializeComponent();
            }

            // Centering comes before LoadWindowSettings, so stored Left/Top replace the centered
            // position only when they exist, and a window with no stored location stays centered.
            this.CenterWindow();

            LoadWindowSettings(localComputerSettings.Value);
            ApplyConfig(userSettings.Value);
        }

        // Passing true runs Shutdown through the synchronization context captured here, the UI
        // thread's, when the host begins stopping.
        lifetime.ApplicationStopping.Register(Shutdown, true);

        disposables = new CompositeDisposable
        {
            dispatcher.WhenCommand<CenterWindow>()
                .ObserveOnSynchronizationContext()
                .Subscribe(d => this.CenterWindow()),

            dispatcher.WhenCommand<RestoreRunningInstance>()
                .ObserveOnSynchronizationContext()
                .Subscribe(d =>
                {
                    // Brings a running window forward, restores it if minimized, then publishes
                    // the state it ended in.
                    this.BringWindowToFront();
                    Activate();
                    this.RestoreWindow();

                    SendWindowStateChangedMessage(dispatcher, WindowState);
                }),

            dispatcher.WhenCommand<Shutdown>()
                .ObserveOnSynchronizationContext()
                .Subscribe(d => Shutdown()),

            dispatcher.WhenCommand<ToggleOnTop>()
                .ObserveOnSynchronizationContext()
                .Subscribe(d =>
                {
                    Topmost = !Topmost;
                    // Records the toggled value in AlwaysOnTop, the same field ApplyConfig copies
                    // into Topmost.
                    userSettings?.Modify(
                        values =>
                        {
                            values.UserInterface.AlwaysOnTop = Topmost;
                        });
                }),

            dispatcher.WhenCommand<ToggleWindow>()
                .ObserveOnSynchronizationContext()
                .Subscribe(d =>
                {
                    // A minimized window counts as not shown, so toggling restores it instead of
                    // hiding it. The hide path publishes WindowStateChanged without a state
                    // argument, unlike the show path.
                    if (this is { IsVisible: true, WindowState: not WindowState.Minimized })
                    {
                        Hide();
                        dispatcher.Publish(new WindowStateChanged());
                    }
                    else
                    {
                        Show();
                        Activate();
                        this.RestoreWindow();

                        SendWindowStateChangedMessage(dispatcher, WindowState);
                    }
                }),

            userSettings.WhenUpdated.ObserveOnSynchronizationContext()
                .Subscribe(message =>
                {
                    // Reapplies always-on-top whenever user settings change, so a change made
                    // elsewhere takes effect on the open window.
                    ApplyConfig(message.Value);
                }),

            this.WhenLoaded()
                .ObserveOnSynchronizationContext()
                .Subscribe(d =>
                {
                    // Stored coordinates that leave the window outside the visible screens are
                    // discarded by recentering once the window has loaded.
                    if (this.WindowIsOffScreen())
                    {
                        this.CenterWindow();
                    }
                }),

            this.WhenContentRendered()
                .ObserveOnSynchronizationContext()
                .Subscribe(d =>
                {
                    LogInterfaceRendered();
                }),

            this.WhenClosing()
                .Subscribe(e =>
                {
                    // This handler runs synchronously inside Closing, which is required because
                    // Cancel only has effect during the event. When HideWhenClosed is on and no
                    // shutdown is underway, the close becomes a ToggleWindow, which hides the
                    // window.
                    if (!shuttingDown && userSettings.Value.UserInterface.HideWhenClosed)
                    {
                        e.EventArgs.Cancel = true;
                        dispatcher.Execute(new ToggleWindow());
                    }
                    else
                    {
                        SaveSettings(localComputerSettings.Value);
                    }
                }),

            this.WhenKeyDown()
                .Where(e => Keyboard.Modifiers == ModifierKeys.Control && e.EventArgs.Key == Key.L)
                .ObserveOnSynchronizationContext()
                .Subscribe(d =>
                {
                    // Fires only for exactly Control plus L, because any other held modifier makes
                    // the equality fail.
                    dispatcher.Execute(new FocusSearch());
                }),

            // Do not register for mouse clicks when window is closing and the close is not cancelled
            this.WhenMouseLeftButtonDown()
                .TakeUntil(this.WhenClosing().Where(e => !e.EventArgs.Cancel))
                .Delay(TimeSpan.FromMilliseconds(50))
                .ObserveOnSynchronizationContext()
                .Subscribe(e =>
                {
                    // The 50 ms delay lets child controls mark the click handled first. Dragging
                    // then starts only if the press was not consumed and the left button is still
                    // down.
                    if (!e.EventArgs.Handled)
                    {
                        if (e.EventArgs.LeftButton == MouseButtonState.Pressed)
                        {
                            TryDragMove();
                        }
                    }
                }),

            this.WhenMouseWheel()
                .Subscribe(e =>
                {
                    // Control halves the step, and the wheel direction sets the sign, so with
                    // DefaultDelta d a Control-scroll downward sends minus half of d.
                    var delta = Keyboard.Modifiers == ModifierKeys.Control
                        ? ChangeVolume.DefaultDelta / 2
                        : ChangeVolume.DefaultDelta;
                    dispatcher.Execute(new ChangeVolume(e.EventArgs.Delta > 0 ? delta : -delta));
                }),

            this.WhenStateChanged()
                .Where(d => userSettings.Value.UserInterface.HideWhenMinimized && this.WindowState == WindowState.Minimized)
                .ObserveOnSynchronizationContext()
                .Subscribe(d => Hide()),

            this.WhenStateChanged()
                .Subscribe(d => SendWindowStateChangedMessage(dispatcher, this.WindowState)),

            Observable.FromEventPattern<SessionSwitchEventHandler, SessionSwitchEventArgs>(
                h => SystemEvents.SessionSwitch += h,
                h => SystemEvents.SessionSwitch -= h).Subscribe(e =>
            {
                // Connects map to Online, disconnects to Offline, and lock and unlock to their own
                // states. Every other reason, such as logon or logoff, yields null and publishes
                // nothing.
                var state = e.EventArgs.Reason switch
                {
                    SessionSwitchReason.ConsoleConnect => WorkspaceState.Online,
                    SessionSwitchReason.RemoteConnect => WorkspaceState.Online,
                    SessionSwitchReason.ConsoleDisconnect => WorkspaceState.Offline,
                    SessionSwitchReason.RemoteDisconnect => WorkspaceState.Offline,
                    SessionSwitchReason.SessionLock => WorkspaceState.Locked,
                    SessionSwitchReason.SessionUnlock => WorkspaceState.Unlocked,
                    _ => (WorkspaceState?)null
                };

                if (state.HasValue)
                {
                    dispatcher.Publish(new WorkspaceStateChange(state.Value));
                }
            })
        };

        // Logs each keyboard focus move inside the window, including the element's name when it
        // has one. This handler is not part of disposables, so Dispose does not remove it.
        Keyboard.AddGotKeyboardFocusHandler(this, (sender, e) =>
        {
            if (e.NewFocus is FrameworkElement element)
            {
                if (!string.IsNullOrWhiteSpace(element.Name))
                {
                    LogFocusedNamedElement(element.Name, element.GetType().Name);
                }
                else
                {
                    LogFocusedElement(element.GetType().Name);
                }
            }
        });
    }

    protected override void Dispose(bool disposing)
    {
        // The disposed guard makes repeated calls no-ops. Subscriptions are released only on an
        // explicit dispose, while the base class is still called on either path.
        if (!disposed)
        {
            if (disposing)
            {
                disposables?.Dispose();
            }

            disposed = true;
            base.Dispose(disposing);
        }
    }

    private void TryDragMove()
    {
        try
        {
            // Reached after the delayed click handler, when the press that started it may already
            // be over.
            DragMove();
        }
        catch (Exception)
        {
            // Exception can happen here, should be safe to ignore it
        }
    }

    private void ApplyConfig(UserSettings settings)
    {
        Topmost = settings.UserInterface.AlwaysOnTop;
    }

    private void LoadWindowSettings(LocalAppSettings settings)
    {
        // Each stored value replaces the current one only when present; a null keeps the XAML size
        // or the centered position.
        Width = settings.Window.Width ?? Width;
        Height = settings.Window.Height ?? Height;
        Left = settings.Window.LocationLeft ?? Left;
        Top = settings.Window.LocationTop ?? Top;

        // Maximizing after setting size and position leaves those values as the bounds the window
        // returns to when restored.
        if (settings.Window.Maximized)
        {
            WindowState = WindowState.Maximized;
        }
    }

    private void SaveSettings(LocalAppSettings settings)
    {
        // Writes the geometry into the passed settings object; it is called from the Closing
        // handler only when the close is not cancelled.
        settings.Window.Maximized = WindowState == WindowState.Maximized;
        settings.Window.LocationLeft = Left;
        settings.Window.LocationTop = Top;
        settings.Window.Width = Width;
        settings.Window.Height = Height;
    }

    private void Shutdown()
    {
        // Must be set before Close so the Closing handler sees it and does not cancel.
        shuttingDown = true;
        Close();
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
        // Input is forwarded only when DataContext is a MainViewModel; otherwise the key press is
        // ignored.
        if (DataContext is MainViewModel vm)
        {
            vm.KeyDown(e);
        }
    }

    private void Window_Drop(object sender, DragEventArgs e)
    {
        // Drops follow the same rule, reaching the view model only when DataContext is a
        // MainViewModel.
        if (DataContext is MainViewModel vm)
        {
            vm.Drop(e);
        }
    }

    private static void SendWindowStateChangedMessage(IDispatcher dispatcher, WindowState windowState)
    {
        // Translates the WPF state into the message's own enum; any value outside these three
        // cases publishes nothing.
        switch (windowState)
        {
            case WindowState.Normal:
                dispatcher.Publish(new WindowStateChanged(WindowStateChanged.State.Normal));
                break;

            case WindowState.Minimized:
                dispatcher.Publish(new WindowStateChanged(WindowStateChanged.State.Minimized));
                break;

            case WindowState.Maximized:
                dispatcher.Publish(new WindowStateChanged(WindowStateChanged.State.Maximized));
                break;
        }
    }

    /// <summary>
    /// The LoggerMessage source generator implements these partial methods, which write through the
    /// logger field.
    /// </summary>
    [LoggerMessage(0, LogLevel.Information, "User interface rendered")]
    partial void LogInterfaceRendered();

    [LoggerMessage(1, LogLevel.Debug, "Focus changed of type {type}")]
    partial void LogFocusedElement(string type);

    [LoggerMessage(2, LogLevel.Debug, "Focus changed to named element {name} of type {type}")]
    partial void LogFocusedNamedElement(string name, string type);

    /// <summary>
    /// The format keeps up to four decimals, so 12.3456789 ms is logged as 12.3457.
    /// </summary>
    [LoggerMessage(3, LogLevel.Trace, "ctor ({elapsed_ms:0.####} ms)")]
    partial void LogConstructor(double elapsed_ms);

    [LoggerMessage(4, LogLevel.Trace, "InitializeComponent ({elapsed_ms:0.####} ms)")]
    partial void LogInitializedComponent(double elapsed_ms);
}
