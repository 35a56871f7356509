using System.Reactive.Linq;

namespace System.Reactive.Disposables;

public static class ObservableAsyncExtensions
{
	/// <summary>
	/// Runs the asynchronous handler for each value, one after another in order; disposing the
	/// result ends the subscription. A failing handler skips its value, the next ones still run.
	/// </summary>
	public static IDisposable SubscribeAsync<T>(this IObservable<T> source, Func<T, Task> onNext)
	{
		return source
			.Select(value => Observable.FromAsync(() => onNext(value)).Catch(Observable.Empty<Unit>()))
			.Concat()
			.Subscribe();
	}
}
