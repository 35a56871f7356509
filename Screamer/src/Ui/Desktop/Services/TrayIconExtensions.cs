/*
 * Turns the tray icon's message-window mouse events into an observable of their event arguments;
 * the handler is attached on each subscription and detached when that subscription is disposed.
 */
using System;
using System.Reactive.Linq;
using H.NotifyIcon.Core;

namespace Screamer.Ui.Desktop.Services;

public static class TrayIconExtensions
{
    /// <summary>
    /// The mouse events of the tray icon.
    /// </summary>
    public static IObservable<MessageWindow.MouseEventReceivedEventArgs> WhenMouseEvent(this TrayIcon trayIcon) =>
        Observable.FromEventPattern<EventHandler<MessageWindow.MouseEventReceivedEventArgs>, MessageWindow.MouseEventReceivedEventArgs>(
                h => trayIcon.MessageWindow.MouseEventReceived += h,
                h => trayIcon.MessageWindow.MouseEventReceived -= h)
            .Select(e => e.EventArgs);
}
