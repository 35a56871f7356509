/*
 * Shows the application's notification-area icon while the host runs: it is built when HostStarted
 * arrives and torn down when HostStopping arrives, both handled on the UI thread. A left click
 * toggles the main window, and a right-button press rebuilds the context menu so that its Resume
 * or Stop entry matches the stream's current state. Track updates from the stream model set the
 * tooltip and, when the user setting asks for it, raise a balloon through the same handler that
 * serves ShowSystemNotification commands. The commands behind the menu items are created once in
 * the constructor and forward to the application, audio, stream and window models.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Toolkit.Mvvm.Input;
using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Toolkit.Diagnostics;
using Screamer.Windows.Core.ApplicationModels;
using Screamer.Windows.Core.Messages.Commands;
using Screamer.Core.ApplicationModels;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Hosting.Events;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Streaming.Events;

namespace Screamer.Windows.Services;

public class TrayIcon : IDisposable,
                        IExecuteOnUi<ShowSystemNotification>,
                        IObserveOnUi<HostStarted>,
                        IObserveOnUi<HostStopping>
{
    private readonly IStreamModel                       streamModel;
    private readonly ISettings<UserSettings>            userSettings;
    private readonly IAsyncRelayCommand                 centerWindowCommand;
    private readonly IAsyncRelayCommand                 resumeCommand;
    private readonly IAsyncRelayCommand                 shutdownCommand;
    private readonly IAsyncRelayCommand                 stopCommand;
    private readonly IRelayCommand                      toggleMuteCommand;
    private readonly IAsyncRelayCommand                 toggleWindowCommand;
    /// <summary>
    /// Null until HostStarted runs; Dispose and the notification handler check for null because
    /// they can run before the icon exists.
    /// </summary>
    private          TaskbarIcon?                       taskbarIcon;
    private          Icon?                              idleIcon;
    private          Icon?                              connectingIcon;
    private          Icon?                              playIcon;
    private          bool                               disposed;
    private          IDisposable?                       subscriptions;

    public TrayIcon(IApplicationModel         applicationModel,
                    IAudioModel               audioModel,
                    IStreamModel              streamModel,
                    IWindowModel              windowModel,
                    ISettings<UserSettings>   userSettings)
    {
        this.streamModel = streamModel;
        this.userSettings = userSettings;
        // Each command wraps a single model call; building them once lets every rebuilt menu reuse
        // the same instances.
        centerWindowCommand = new AsyncRelayCommand(() => windowModel.CenterWindow());
        resumeCommand = new AsyncRelayCommand(() => streamModel.Resume());
        shutdownCommand = new AsyncRelayCommand(() => applicationModel.Shutdown());
        stopCommand = new AsyncRelayCommand(() => streamModel.StopAll());
        toggleMuteCommand = new RelayCommand(() => audioModel.ToggleMute());
        toggleWindowCommand = new AsyncRelayCommand(() => windowModel.ToggleWindow());
    }

    /// <summary>
    ///     Releases unmanaged and - optionally - managed resources.
    /// </summary>
    ~TrayIcon() => Dispose(false);

    /// <summary>
    ///     Disposes the resources used by the tray icon.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    ///     Releases unmanaged and - optionally - managed resources.
    /// </summary>
    /// <param name="disposing">
    ///     true to release both managed and unmanaged resources;
    ///     false to release only unmanaged resources.
    /// </param>
    protected virtual void Dispose(bool disposing)
    {
        // Guards against a second disposal, since HostStopping already calls Dispose(true) and a
        // later Dispose() call would otherwise release everything again.
        if (disposed)
        {
            return;
        }
        if (taskbarIcon is not null)
        {
            // Workaround to make sure the tray icon disappears immediately on windows quit
            taskbarIcon.Visibility = Visibility.Hidden;
            taskbarIcon.Dispose();
        }
        // Subscriptions and icons are managed objects, so they are released only on an explicit
        // Dispose and not from the finalizer.
        if (disposing)
        {
            subscriptions?.Dispose();
            taskbarIcon?.Dispose();
            idleIcon?.Dispose();
            connectingIcon?.Dispose();
            playIcon?.Dispose();
        }

        // Set last, so that any later call returns at the guard above.
        disposed = true;
    }

    /// <summary>
    /// Loads three tray icons from application resources, creates a visible taskbar icon showing
    /// the idle icon with a first menu, and then wires up the mouse and track subscriptions; all of
    /// these belong to the instance and are released in Dispose.
    /// </summary>
    public Task Handle(HostStarted message)
    {
        // Icon(Stream, Size) picks the image in the .ico file closest to the requested 16x16 size.
        idleIcon = new Icon(Application.GetResourceStream(new Uri("/Resources/screamer.ico", System.UriKind.Relative)).Stream,
                            size: new System.Drawing.Size(16, 16));
        connectingIcon = new Icon(Application
                                 .GetResourceStream(new Uri("/Resources/tray_connecting.ico", System.UriKind.Relative))
                                 .Stream,
                                  size: new System.Drawing.Size(16, 16));
        playIcon = new Icon(Application.GetResourceStream(new Uri("/Resources/tray_play.ico", System.UriKind.Relative))
                                       .Stream,
                            size: new System.Drawing.Size(16, 16));
        taskbarIcon = new TaskbarIcon
        {
            Icon = idleIcon,
            ToolTipText = "Screamer Radio",
            Visibility = Visibility.Visible,
            ContextMenu = GetContextMenu(),
        };
        // All three subscriptions share one CompositeDisposable, so Dispose cancels them together.
        subscriptions = new CompositeDisposable
        {
            Observable.FromEventPattern(taskbarIcon, nameof(TaskbarIcon.TrayLeftMouseUp))
                      .Subscribe(_ => toggleWindowCommand.ExecuteAsync(null)),
            Observable.FromEventPattern(taskbarIcon, nameof(TaskbarIcon.TrayRightMouseDown))
                      .Subscribe(_ => taskbarIcon.ContextMenu = GetContextMenu()),
            streamModel.WhenUpdated.OfType<TrackUpdated>()
                       .Where(m => m.Context.IsLatest)
                       .ObserveOnSynchronizationContext()
                       .Subscribe(n =>
                        {
                            if (taskbarIcon is null)
                            {
                                return;
                            }
                            // Uses the track's display title when the track has one, and otherwise
                            // falls back to the session title.
                            string text = n.Context.Session.Track.HasTitle()
                                              ? n.Context.Session.Track.DisplayTitle
                                              : n.Context.Session.Title;
                            taskbarIcon.ToolTip = text.LimitString(63);
                            // The setting is read on every update, so a change takes effect at the
                            // next track without resubscribing.
                            if (userSettings.Value.UserInterface.SystemNotificationOnTrackChange)
                            {
                                // Reuses the notification handler, with the station name as the
                                // caption and the title text as the body; the completed task it
                                // returns is ignored.
                                Handle(new ShowSystemNotification(streamModel.GetStationName(n.Context),
                                                                  text));
                            }
                        })
        };
        return Task.CompletedTask;
    }

    /// <summary>
    /// The icon is disposed when the host stops, so it leaves the tray before the process exits
    /// instead of waiting for the finalizer.
    /// </summary>
    public Task Handle(HostStopping message)
    {
        Dispose(true);
        return Task.CompletedTask;
    }

    public Task Handle(ShowSystemNotification message)
    {
        // Before HostStarted the icon is null, so the notification is dropped.
        taskbarIcon?.ShowBalloonTip(message.Caption, message.Message, GetIcon(message));
        return Task.CompletedTask;
    }

    /// <summary>
    /// Builds a fresh ContextMenu from GetMenuItems; it is called once at start and again on each
    /// right-button press.
    /// </summary>
    private ContextMenu GetContextMenu()
    {
        var contextMenu = new ContextMenu();
        foreach (var control in GetMenuItems())
        {
            contextMenu.Items.Add(control);
        }

        return contextMenu;
    }

    private IEnumerable<Control> GetMenuItems()
    {
        yield return new MenuItem {Header = "Show/hide", Command = toggleWindowCommand, FontWeight = FontWeights.Bold};
        yield return new MenuItem {Header = "Center window", Command = centerWindowCommand};
        yield return new Separator();
        yield return new MenuItem {Header = "Toggle mute", Command = toggleMuteCommand};
        yield return new Separator();
        // CanResume is read while the menu is being built, so exactly one of Resume or Stop
        // appears: Resume when CanResume returns true, Stop otherwise.
        yield return streamModel.CanResume()
                         ? new MenuItem {Header = "Resume", Command = resumeCommand}
                         : new MenuItem {Header = "Stop", Command = stopCommand};
        yield return new Separator();
        yield return new MenuItem {Header = "Exit", Command = shutdownCommand};
    }

    /// <summary>
    /// Warning and Error map to their own balloon icons; any other notification type is shown as
    /// Info.
    /// </summary>
    private static BalloonIcon GetIcon(ShowSystemNotification message)
    {
        // Guard.IsNotNull throws ArgumentNullException for a null message before the switch reads
        // it.
        Guard.IsNotNull(message, nameof(message));

        return message.NotificationType switch
        {
            NotificationType.Warning => BalloonIcon.Warning,
            NotificationType.Error => BalloonIcon.Error,
            _ => BalloonIcon.Info,
        };
    }
}
