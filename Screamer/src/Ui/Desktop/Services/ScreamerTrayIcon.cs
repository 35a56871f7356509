/*
 * Puts the application's icon in the Windows notification area for the lifetime of the host. The
 * HostStarted handler loads three 16-pixel icons from application resources, then creates and
 * shows the tray icon. It also subscribes to mouse events and stream-model updates, and Dispose
 * tears all of these subscriptions down through one CompositeDisposable. A left click toggles the
 * main window, while a middle click opens a context menu built fresh from the current stream
 * state. Stream updates swap the icon and tooltip, and track changes and outside notification
 * requests appear as balloon notifications through the same tray icon.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Drawing = System.Drawing;
using CommunityToolkit.Mvvm.Input;
using H.NotifyIcon.Core;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Hosting.Events;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Streaming.Events;
using Screamer.Core.Ui.ApplicationModels;
using Screamer.Core.Ui.ApplicationModels.Audio;
using Screamer.Core.Ui.ApplicationModels.Notifications;
using Screamer.Core.Ui.ApplicationModels.Streaming;
using Screamer.Core.Ui.Messages.Commands;
using Screamer.Ui.Desktop.ApplicationModels.Windowing;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;

namespace Screamer.Ui.Desktop.Services;

public class ScreamerTrayIcon : IDisposable,
    IExecuteOnUi<ShowSystemNotification>,
    IObserveOnUi<HostStarted>,
    IObserveOnUi<HostStopping>
{
    private readonly AsyncRelayCommand centerWindowCommand;
    private readonly AsyncRelayCommand resumeCommand;
    private readonly AsyncRelayCommand shutdownCommand;
    private readonly AsyncRelayCommand stopCommand;
    private readonly RelayCommand toggleMuteCommand;
    private readonly AsyncRelayCommand toggleWindowCommand;
    private readonly IStreamModel streamModel;
    private readonly ISettings<UserSettings> userSettings;
    /// <summary>
    /// Guards against repeated disposal, since HostStopping, an explicit Dispose call and the
    /// finalizer can all reach Dispose(bool).
    /// </summary>
    private bool disposed;
    /// <summary>
    /// These icons stay null until HostStarted runs. The tray icon refers to them only through
    /// their Handle, so they are freed after it in Dispose.
    /// </summary>
    private Drawing.Icon idleIcon;
    private Drawing.Icon connectingIcon;
    private Drawing.Icon playIcon;
    private CompositeDisposable? subscriptions;
    private TrayIcon trayIcon;

    public ScreamerTrayIcon(
        IApplicationModel applicationModel,
        IAudioModel audioModel,
        IStreamModel streamModel,
        IWindowModel windowModel,
        ISettings<UserSettings> userSettings)
    {
        this.streamModel = streamModel;
        this.userSettings = userSettings;

        // Each command captures the model passed in here, so the click subscriptions and menu
        // items only need to call Execute or ExecuteAsync.
        this.centerWindowCommand = new AsyncRelayCommand(() => windowModel.CenterWindow());
        this.resumeCommand = new AsyncRelayCommand(() => streamModel.Resume());
        this.shutdownCommand = new AsyncRelayCommand(() => applicationModel.Shutdown());
        this.stopCommand = new AsyncRelayCommand(() => streamModel.StopAll());
        this.toggleMuteCommand = new RelayCommand(() => audioModel.ToggleMute());
        this.toggleWindowCommand = new AsyncRelayCommand(() => windowModel.ToggleWindow());
    }

    ~ScreamerTrayIcon()
    {
        Dispose(disposing: false);
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Hiding the icon before disposing it takes it out of the notification area. Subscriptions and
    /// the icon images are released only when disposing is true.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }

        if (this.trayIcon != null)
        {
            this.trayIcon.Hide();
            this.trayIcon.Dispose();
        }

        if (disposing)
        {
            this.subscriptions?.Dispose();
            this.trayIcon?.Dispose();
            this.idleIcon?.Dispose();
            this.connectingIcon?.Dispose();
            this.playIcon?.Dispose();
        }

        this.disposed = true;
    }

    public Task Handle(HostStarted message)
    {
        var idleIconStream = System.Windows.Application.GetResourceStream(new Uri("/Assets/screamer.ico", UriKind.Relative)).Stream;
        // The two 16s ask for the 16 by 16 image from the .ico resource, which is the small tray
        // size.
        this.idleIcon = new Drawing.Icon(idleIconStream, 16, 16);

        var connectingIconStream = System.Windows.Application.GetResourceStream(new Uri("/Assets/tray_connecting.ico", UriKind.Relative)).Stream;
        this.connectingIcon = new Drawing.Icon(connectingIconStream, 16, 16);

        var playIconStream = System.Windows.Application.GetResourceStream(new Uri("/Assets/tray_play.ico", UriKind.Relative)).Stream;
        this.playIcon = new Drawing.Icon(playIconStream, 16, 16);

        // The constructor argument is the process's executable path, or "Screamer" when MainModule
        // or its FileName is null.
        this.trayIcon = new TrayIcon(Process.GetCurrentProcess().MainModule?.FileName ?? "Screamer")
        {
            Icon = this.idleIcon.Handle,
            ToolTip = "Screamer Radio",
            Visibility = IconVisibility.Visible
        };

        // The icon is created and shown before the subscriptions below are attached to it.
        this.trayIcon.Create();
        this.trayIcon.Show();

        // Both mouse subscriptions react only to button-down events. StateChanged and TrackUpdated
        // pass only when their context is the latest, so updates from older contexts leave the
        // icon and tooltip alone.
        this.subscriptions = new CompositeDisposable
        {
            this.trayIcon.WhenMouseEvent()
                .Where(x => x.MouseEvent == MouseEvent.IconLeftMouseDown)
                .ObserveOn(System.Reactive.Concurrency.Scheduler.CurrentThread)
                .Subscribe(_ => this.toggleWindowCommand.ExecuteAsync(null)),

                this.trayIcon.WhenMouseEvent()
                    .Where(x => x.MouseEvent == MouseEvent.IconMiddleMouseDown)
                    .ObserveOn(System.Reactive.Concurrency.Scheduler.CurrentThread)
                    .Subscribe(_ => this.ShowMenu()),

            this.streamModel.WhenUpdated.OfType<StateChanged>()
                .Where(e => e.Context.IsLatest)
                .ObserveOnSynchronizationContext()
                .Subscribe(stateChanged =>
                    {
                        // Playing, connecting or idle, the tray icon shows the state.
                        this.trayIcon.Icon = stateChanged.Context.IsPlaying()
                            ? this.playIcon.Handle
                            : stateChanged.Context.IsConnecting() ? this.connectingIcon.Handle : this.idleIcon.Handle;
                    }),

            this.streamModel.WhenUpdated.OfType<TrackUpdated>()
                .Where(m => m.Context.IsLatest)
                .ObserveOnSynchronizationContext()
                .Subscribe(trackUpdated =>
                {
                    // An update that arrives when no tray icon exists changes nothing.
                    if (this.trayIcon == null)
                    {
                        return;
                    }

                    // The track's display title is preferred when the track has a title. Otherwise
                    // the session title is used, for example when a stream sends no track
                    // metadata.
                    var trackTitle = trackUpdated.Context.Session.Track.HasTitle() ? trackUpdated.Context.Session.Track.DisplayTitle : trackUpdated.Context.Session.Title;
                    // The title goes through LimitString with 63, and when that gives null the
                    // tooltip falls back to "Screamer Radio".
                    this.trayIcon.ToolTip = trackTitle.LimitString(63) ?? "Screamer Radio";

                    // The setting is read on every update, so turning it on or off takes effect
                    // without resubscribing.
                    if (this.userSettings.Value.UserInterface.SystemNotificationOnTrackChange)
                    {
                        // This reuses this class's own notification handler, with the station name
                        // as the caption and the title as the message.
                        Handle(new ShowSystemNotification(this.streamModel.GetStationName(trackUpdated.Context), trackTitle));
                    }
                })
        };

        return Task.CompletedTask;
    }

    /// <summary>
    /// This handler frees the icon, subscriptions and images. The finalizer's later Dispose(false)
    /// call then returns early because disposed is already set.
    /// </summary>
    public Task Handle(HostStopping message)
    {
        Dispose(true);

        return Task.CompletedTask;
    }

    public Task Handle(ShowSystemNotification message)
    {
        if (this.trayIcon == null)
        {
            return Task.CompletedTask;
        }

        // Warning maps to Warning and Danger maps to Error. Any other type, including ones added
        // later, shows as Info.
        var icon = message.NotificationType switch
        {
            NotificationType.Warning => NotificationIcon.Warning,
            NotificationType.Danger => NotificationIcon.Error,
            _ => NotificationIcon.Info
        };
        // A null or empty message is replaced by placeholder text, so the notification always has
        // a body.
        var text = !string.IsNullOrEmpty(message.Message) ? message.Message : "[no message]";

        // Each notification is requested with a one-second timeout.
        this.trayIcon.ShowNotification(message.Caption, text, icon, timeout: TimeSpan.FromSeconds(1));

        return Task.CompletedTask;
    }

    private void ShowMenu()
    {
        if (this.trayIcon == null)
        {
            return;
        }

        // The menu is rebuilt on every middle click, so the Resume/Stop entry reflects the stream
        // state at that moment.
        var popupMenu = new PopupMenu();

        foreach (var item in GetMenuItems())
        {
            popupMenu.Items.Add(item);
        }

        // This brings the tray icon's window to the foreground before the menu opens. The return
        // value is discarded.
        var _ = WindowUtilities.SetForegroundWindow(this.trayIcon.WindowHandle);

        // The cursor position is in screen coordinates, and the menu opens at that point.
        NativeMethods.GetCursorPos(out var point);

        popupMenu.Show(this.trayIcon.WindowHandle, point.X, point.Y);
    }

    private IEnumerable<PopupItem> GetMenuItems()
    {
        // Execute on an AsyncRelayCommand starts the model call and returns without awaiting it.
        yield return new PopupMenuItem("Show/hide", (_, _) => this.toggleWindowCommand.Execute(null));

        yield return new PopupMenuItem("Center window", (_, _) => this.centerWindowCommand.Execute(null));

        yield return new PopupMenuSeparator();

        yield return new PopupMenuItem("Toggle mute", (_, _) => this.toggleMuteCommand.Execute(null));

        yield return new PopupMenuSeparator();

        // Only one of Resume or Stop appears, chosen by CanResume when the menu is built.
        yield return this.streamModel.CanResume() ?
            new PopupMenuItem("Resume", (_, _) => this.resumeCommand.Execute(null)) :
            new PopupMenuItem("Stop", (_, _) => this.stopCommand.Execute(null));

        yield return new PopupMenuSeparator();

        yield return new PopupMenuItem("Exit", (_, _) => this.shutdownCommand.Execute(null));
    }

    /// <summary>
    /// This struct has two 32-bit ints in sequential order, X then Y, which matches the layout
    /// GetCursorPos writes into.
    /// </summary>
    private struct Point
    {
        public int X;
        public int Y;
    }

    private static class NativeMethods
    {
        [DllImport("user32.dll")]
        public static extern bool GetCursorPos(out Point point);
    }
}
