/*
 * Exposes WPF element and window events as Rx observables. Each subscription attaches its own
 * handler, and disposing the subscription detaches it, so a subscriber that disposes cannot keep
 * the element alive through the event. Each value carries the sender and the event arguments.
 */
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;

namespace System.Windows;

/// <summary>
/// The events of elements and windows as observables.
/// </summary>
public static class ElementEventExtensions
{
    /// <summary>
    /// Fires each time the element enters the visual tree, so a subscriber can see it more than
    /// once.
    /// </summary>
    public static IObservable<EventPattern<RoutedEventArgs>> WhenLoaded(this FrameworkElement element) =>
        Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => element.Loaded += h, h => element.Loaded -= h);

    public static IObservable<EventPattern<RoutedEventArgs>> WhenUnloaded(this FrameworkElement element) =>
        Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => element.Unloaded += h, h => element.Unloaded -= h);

    /// <summary>
    /// A subscriber can set Handled on the arguments to stop the key from routing further.
    /// </summary>
    public static IObservable<EventPattern<KeyEventArgs>> WhenKeyDown(this UIElement element) =>
        Observable.FromEventPattern<KeyEventHandler, KeyEventArgs>(h => element.KeyDown += h, h => element.KeyDown -= h);

    public static IObservable<EventPattern<MouseButtonEventArgs>> WhenMouseLeftButtonDown(this UIElement element) =>
        Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(h => element.MouseLeftButtonDown += h, h => element.MouseLeftButtonDown -= h);

    public static IObservable<EventPattern<MouseEventArgs>> WhenMouseMove(this UIElement element) =>
        Observable.FromEventPattern<MouseEventHandler, MouseEventArgs>(h => element.MouseMove += h, h => element.MouseMove -= h);

    public static IObservable<EventPattern<MouseWheelEventArgs>> WhenMouseWheel(this UIElement element) =>
        Observable.FromEventPattern<MouseWheelEventHandler, MouseWheelEventArgs>(h => element.MouseWheel += h, h => element.MouseWheel -= h);

    /// <summary>
    /// Fires once the window's content has first been drawn.
    /// </summary>
    public static IObservable<EventPattern<EventArgs>> WhenContentRendered(this Window window) =>
        Observable.FromEventPattern<EventHandler, EventArgs>(h => window.ContentRendered += h, h => window.ContentRendered -= h);

    /// <summary>
    /// Rx calls the subscriber inside the event, so a subscriber that sets Cancel synchronously can
    /// keep the window open.
    /// </summary>
    public static IObservable<EventPattern<CancelEventArgs>> WhenClosing(this Window window) =>
        Observable.FromEventPattern<CancelEventHandler, CancelEventArgs>(h => window.Closing += h, h => window.Closing -= h);

    /// <summary>
    /// Carries plain EventArgs; the new state has to be read from the window's WindowState.
    /// </summary>
    public static IObservable<EventPattern<EventArgs>> WhenStateChanged(this Window window) =>
        Observable.FromEventPattern<EventHandler, EventArgs>(h => window.StateChanged += h, h => window.StateChanged -= h);
}
