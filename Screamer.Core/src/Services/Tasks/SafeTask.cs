using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace Screamer.Core.Services.Tasks;

/// <summary>
/// Runs work whose failure must not escape: the returned task never faults, an exception is
/// logged instead. Running tasks are tracked, so the program can wait for them before it exits.
/// </summary>
public static class SafeTask
{
	private static readonly ConcurrentDictionary<Task, bool> RunningTasks = new();

	public static Task Run(Func<Task> action, ILogger logger, LogLevel level = LogLevel.Error, string? message = null)
	{
		return Track(RunAsync(action, exception => logger.Log(level, exception, message ?? "Task failed")));
	}

	/// <summary>
	/// Completes when every task started through this class has ended.
	/// </summary>
	public static Task WhenAll() => Task.WhenAll(RunningTasks.Keys);

	private static async Task RunAsync(Func<Task> action, Action<Exception> onError)
	{
		try
		{
			await Task.Run(action).ConfigureAwait(false);
		}
		catch (Exception exception)
		{
			onError(exception);
		}
	}

	private static Task Track(Task task)
	{
		RunningTasks.TryAdd(task, true);
		task.ContinueWith(t => RunningTasks.TryRemove(t, out _), TaskScheduler.Default);
		return task;
	}
}
