/*
 * Connects the WPF main window to the app's dispatcher, its settings stores, the host lifetime and
 * OS session events through Rx subscriptions that are gathered in one CompositeDisposable and
 * released in Dispose. At construction, the saved size and position are read from the local
 * settings and always-on-top from the user settings. Commands arriving through the dispatcher
 * observer show, hide, centre or close the window. Window, mouse and keyboard events are turned
 * back into dispatcher commands and messages such as WindowStateChanged and WorkspaceStateChange.
 * A real close writes the window bounds back to the local settings, unless HideWhenClosed turns
 * the close into a hide.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Win32;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Messages.Commands;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Settings;
using Screamer.Core.Models.VolumeControl.Commands;
using Screamer.Core.Ui.Configuration.Settings;
using Screamer.Core.Ui.Messages.Events;
using Screamer.Ui.Desktop.ApplicationModels.Windowing.Commands;
using Screamer.Ui.Desktop.Windows;

namespace Screamer.Ui.Desktop.Views;

public partial class MainWindow : ScreamerWindow
{
    /// <summary>
    /// Holds every subscription made by the full constructor. It stays null after the parameterless
    /// constructor, which Dispose allows for with its null-conditional call.
    /// </summary>
    private readonly CompositeDisposable subscriptions;
    private readonly ILogger logger;

    private bool disposed;
    /// <summary>
    /// Set only by Shutdown just before it calls Close, so that the Closing handler saves the
    /// settings rather than cancelling the close to hide the window.
    /// </summary>
    private bool shuttingDown;

    public MainWindow()
    {
        // No services are passed in, so logging is discarded, no subscriptions are made and
        // subscriptions stays null.
        logger = NullLogger.Instance;

        InitializeComponent();
    }

    public MainWindow(IHostApplicationLifetime lifetime,
        IDispatcher dispatcher,
        IDispatcherObserver dispatcherObserver,
        ISettings<LocalAppSettings> localComputerSettings,
        ISettings<UserSettings> userSettings,
        ILogger<MainWindow> logger)
    {
        this.logger = logger;

        // The outer Measure scope times all of the setup inside it, while the inner one times
        // InitializeComponent on its own. Each scope reports through its Trace log method when it
        // is disposed.
        using (var _ = logger.Measure(elapsed => LogConstructor(elapsed.TotalMilliseconds)))
        {
            using (logger.Measure(elapsed => LogInitializedComponent(elapsed.TotalMilliseconds)))
            {
                InitializeComponent();
            }

            // Centering the window is done after all XAML has been initialized
            // Doing it here will use the (minimum) Width and Height properties
            this.CenterWindow();

            // Runs after CenterWindow, so any saved size or position replaces the centred
            // placement.
            LoadWindowSettings(localComputerSettings.Value);

            // Sets Topmost from the user settings. The same call runs again on each later settings
            // update.
            ApplyConfig(userSettings.Value);
        }

        // This Window does not own the lifecycle of the host's application
        // The host may request application shutdown (ie app.exe -waitforparent) but the window may
        // still need to run asynchronous operations during OnClosed to satisfy the host's shutdown requirements
        // The window can either stick around after the host shutdown request if its still needed
        // or close at a time that makes sense.
        lifetime.ApplicationStopping.Register(Shutdown, true);

        // Each handler below ends when Dispose disposes this collection. The Closing, mouse wheel,
        // second StateChanged and session switch subscriptions have no
        // ObserveOnSynchronizationContext step, unlike the rest.
        subscriptions =
        [
            dispatcherObserver.WhenCommand<CenterWindow>()
                .ObserveOnSynchronizationContext()
                .Subscribe(d => this.CenterWindow()),

            dispatcherObserver.WhenCommand<RestoreRunningInstance>()
                .ObserveOnSynchronizationContext()
                .Subscribe(d =>
                {
                    // Restores the window, then publishes its resulting state so that listeners
                    // match what is on screen.
                    this.BringWindowToFront();
                    Activate();
                    this.RestoreWindow();
                    SendWindowStateChangedMessage(dispatcher, WindowState);
                }),

            dispatcherObserver.WhenCommand<Screamer.Core.Ui.Messages.Commands.Shutdown>()
                .ObserveOnSynchronizationContext()
                .Subscribe(d => Shutdown()),

            dispatcherObserver.WhenCommand<ToggleOnTop>()
                .ObserveOnSynchronizationContext()
                .Subscribe(d =>
                {
                    // Flips Topmost and stores the new value. The settings update that follows
                    // runs ApplyConfig, which sets Topmost to that same value again.
                    Topmost = !Topmost;

                    userSettings?.Modify(values =>
                    {
                        values.UserInterface.AlwaysOnTop = Topmost;
                    });
                }),

            dispatcherObserver.WhenCommand<ToggleWindow>()
                .ObserveOnSynchronizationContext()
                .Subscribe(d =>
                {
                    // A visible, non-minimized window is hidden, and a null state is published in
                    // place of one of the three named states. A hidden or minimized window is
                    // shown, activated and restored instead.
                    if (IsVisible && WindowState != WindowState.Minimized)
                    {
                        Hide();
                        dispatcher.Publish(new WindowStateChanged(null));
                    }
                    else
                    {
                        Show();
                        Activate();
                        this.RestoreWindow();
                        SendWindowStateChangedMessage(dispatcher, WindowState);
                    }
                }),

            userSettings.WhenUpdated
                .ObserveOnSynchronizationContext()
                .Subscribe(message => ApplyConfig(message.Value)),

            this.WhenLoaded()
                .ObserveOnSynchronizationContext()
                .Subscribe(d =>
                {
                    // A position restored by LoadWindowSettings can lie off every screen, for
                    // example after a display is removed. In that case the window is recentred.
                    if (this.WindowIsOffScreen())
                    {
                        this.CenterWindow();
                    }

                    // The level meter waits for a window and a workspace state, so both are told
                    // once the window shows.
                    SendWindowStateChangedMessage(dispatcher, WindowState);
                    dispatcher.Publish(new WorkspaceStateChange(WorkspaceState.Connected));
                }),

            this.WhenContentRendered()
                .ObserveOnSynchronizationContext()
                .Subscribe(d => LogInterfaceRendered()),

            this.WhenClosing()
                .Subscribe(e =>
                {
                    // When HideWhenClosed is on and no shutdown is under way, the close is
                    // cancelled and passed to ToggleWindow instead. Otherwise the bounds are
                    // written to the local settings object before the window closes.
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
               .Subscribe(d => dispatcher.Execute(new FocusSearch())),

            this.WhenMouseLeftButtonDown()
                .TakeUntil(this.WhenClosing().Where(c => !c.EventArgs.Cancel))
                .Delay(TimeSpan.FromMilliseconds(50)) // Ugly fix to fix resizing in full screen ?
                .ObserveOnSynchronizationContext()
                .Subscribe(e =>
                {
                    // Runs 50 ms after the press. TakeUntil ends this stream once a Closing event
                    // is not cancelled. A drag starts only if nothing handled the press and the
                    // event args still report the left button as pressed.
                    if (!e.EventArgs.Handled && e.EventArgs.LeftButton == MouseButtonState.Pressed)
                    {
                        TryDragMove();
                    }
                }),

            // Mouse Wheel changes volume
            this.WhenMouseWheel()
                .Subscribe(e =>
                {
                    // With Control held, the step is ChangeVolume.DefaultDelta / 2. For example, a
                    // DefaultDelta of 4 would give 2. A positive wheel delta raises the volume by
                    // the step, and a zero or negative delta lowers it.
                    var increment = Keyboard.Modifiers == ModifierKeys.Control
                        ? ChangeVolume.DefaultDelta / 2
                        : ChangeVolume.DefaultDelta;

                    dispatcher.Execute(new ChangeVolume(e.EventArgs.Delta > 0 ? increment : -increment));
                }),

            this.WhenStateChanged()
                .Where(_ => userSettings.Value.UserInterface.HideWhenMinimized && WindowState == WindowState.Minimized)
                .ObserveOnSynchronizationContext()
                .Subscribe(d => Hide()),

            this.WhenStateChanged()
                .Subscribe(d => SendWindowStateChangedMessage(dispatcher, WindowState)),

            Observable.FromEventPattern<SessionSwitchEventHandler, SessionSwitchEventArgs>(
                    h => SystemEvents.SessionSwitch += h,
                    h => SystemEvents.SessionSwitch -= h)
        .Subscribe(e =>
        {
            // Connect and disconnect reasons, console or remote, map to Connected and
            // Disconnected, and lock and unlock map to their states. Any other reason yields null
            // and publishes nothing.
            WorkspaceState? state = e.EventArgs.Reason switch
            {
                SessionSwitchReason.ConsoleConnect => WorkspaceState.Connected,
                SessionSwitchReason.RemoteConnect => WorkspaceState.Connected,
                SessionSwitchReason.ConsoleDisconnect => WorkspaceState.Disconnected,
                SessionSwitchReason.RemoteDisconnect => WorkspaceState.Disconnected,
                SessionSwitchReason.SessionLock => WorkspaceState.Locked,
                SessionSwitchReason.SessionUnlock => WorkspaceState.Unlocked,
                _ => null
            };

            if (state.HasValue)
            {
                dispatcher.Publish(new WorkspaceStateChange(state.Value));
            }
        }),
    ];

    // Logs each keyboard focus change, including the element's Name when it is not blank. This
    // handler is added directly and is not part of the subscriptions collection.
    Keyboard.AddGotKeyboardFocusHandler(this, (object sender, KeyboardFocusChangedEventArgs e) =>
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

#region IDisposable

protected override void Dispose(bool disposing)
{
    // Makes any Dispose call after the first do nothing.
    if (disposed)
    {
        return;
    }

    if (disposing)
    {
        // The subscriptions are released only when disposing is true, that is, on explicit
        // disposal.
        subscriptions?.Dispose();
    }

    disposed = true;

    base.Dispose(disposing);
}

#endregion IDisposable  

private void TryDragMove()
{
    try
    {
        // Any exception thrown by DragMove is swallowed, so a drag that cannot start leaves the
        // window where it is.
        DragMove();
    }
    catch (Exception)
    {
    }
}

private void ApplyConfig(UserSettings settings)
{
    // AlwaysOnTop is the only user setting that this method applies to the window.
    Topmost = settings.UserInterface.AlwaysOnTop;
}

private void LoadWindowSettings(LocalAppSettings settings)
{
    // A null saved value keeps the current one. For example, a saved Width with no saved Height
    // changes only the width.
    Width = settings.Window.Width ?? Width;
    Height = settings.Window.Height ?? Height;

    Left = settings.Window.LocationLeft ?? Left;
    Top = settings.Window.LocationTop ?? Top;

    if (settings.Window.Maximized)
    {
        WindowState = WindowState.Maximized;
    }
}

private void SaveSettings(LocalAppSettings settings)
{
    // Writes the values onto the LocalAppSettings instance that is passed in. LoadWindowSettings
    // reads the same fields when the window is next built.
    settings.Window.Maximized = this.WindowState == WindowState.Maximized;

    settings.Window.LocationLeft = Left;
    settings.Window.LocationTop = Top;

    settings.Window.Width = Width;
    settings.Window.Height = Height;
}

private void Shutdown()
{
    // The flag must be set before Close. Otherwise, with HideWhenClosed on, the Closing handler
    // would cancel the close and hide the window instead.
    shuttingDown = true;
    Close();
}

#region Event handlers

private void Window_KeyDown(object sender, KeyEventArgs e)
{
    // The key is forwarded only when the DataContext is a MainWindowViewModel. Otherwise the event
    // is ignored.
    if (this.DataContext is MainWindowViewModel viewModel)
    {
        viewModel.KeyDown(e);
    }
}

private void Window_Drop(object sender, DragEventArgs e)
{
    // A drop is forwarded only when the DataContext is a MainWindowViewModel. Otherwise it is
    // ignored.
    if (this.DataContext is MainWindowViewModel viewModel)
    {
        viewModel.Drop(e);
    }
}

#endregion Event handlers

private static void SendWindowStateChangedMessage(
    IDispatcher dispatcher,
    WindowState windowState)
{
    // Each of the three WindowState values maps to the matching message state. Hiding is reported
    // elsewhere with a null state.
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

#region Logging

/// <summary>
/// The LoggerMessage attribute has these partial methods source-generated, and they write through
/// the logger field with event ids 0 to 4.
/// </summary>
[LoggerMessage(
    EventId = 0,
    Level = LogLevel.Information,
    Message = "User interface rendered")]
private partial void LogInterfaceRendered();

[LoggerMessage(
    EventId = 1,
    Level = LogLevel.Debug,
    Message = "Focus changed of type {type}")]
private partial void LogFocusedElement(string type);

[LoggerMessage(
    EventId = 2,
    Level = LogLevel.Debug,
    Message = "Focus changed to named element {name} of type {type}")]
private partial void LogFocusedNamedElement(string name, string type);

/// <summary>
/// The elapsed time is formatted with up to four decimals. For example, 12.345678 ms logs as "ctor
/// (12.3457 ms)".
/// </summary>
[LoggerMessage(
    EventId = 3,
    Level = LogLevel.Trace,
    Message = "ctor ({elapsed_ms:0.####} ms)")]
private partial void LogConstructor(double elapsed_ms);

[LoggerMessage(
    EventId = 4,
    Level = LogLevel.Trace,
    Message = "InitializeComponent ({elapsed_ms:0.####} ms)")]
private partial void LogInitializedComponent(double elapsed_ms);

#endregion Logging
}
