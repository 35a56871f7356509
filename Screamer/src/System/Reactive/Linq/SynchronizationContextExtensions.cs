using System.Threading;

namespace System.Reactive.Linq;

public static class SynchronizationContextExtensions
{
    /// <summary>
    /// Delivers the values on the synchronization context of the caller, such as the UI thread of
    /// the view that subscribes.
    /// </summary>
    public static IObservable<T> ObserveOnSynchronizationContext<T>(this IObservable<T> source) =>
        source.ObserveOn(SynchronizationContext.Current ?? new SynchronizationContext());
}
