// Stand-in for the BASS audio library's .NET wrapper (ManagedBass), written from the callers in Screamer.Audio.BassAudio.
using System.Collections.Concurrent;

namespace ManagedBass.Internal;

/// <summary>One sync set on a channel.</summary>
sealed class SyncEntry(int handle, SyncFlags kind, SyncProcedure procedure, IntPtr user, bool mixtime, bool onetime)
{
	public int Handle { get; } = handle;
	public SyncFlags Kind { get; } = kind;
	public SyncProcedure Procedure { get; } = procedure;
	public IntPtr User { get; } = user;
	public bool Mixtime { get; } = mixtime;
	public bool Onetime { get; } = onetime;
}

/// <summary>
/// Runs the sync procedures that are not mixtime on one background thread, in the order the
/// events happened, as the native library's sync thread does. An exception thrown by a
/// procedure is not caught, as it would not be across the native callback.
/// </summary>
static class SyncDispatcher
{
	static readonly BlockingCollection<Action> Queue = new();
	static readonly object StartGate = new();
	static Thread? _thread;

	public static void Post(Action action)
	{
		lock (StartGate)
		{
			if (_thread is null)
			{
				_thread = new Thread(Run) { IsBackground = true, Name = "BASS sync" };
				_thread.Start();
			}
		}

		Queue.Add(action);
	}

	static void Run()
	{
		foreach (var action in Queue.GetConsumingEnumerable())
		{
			action();
		}
	}
}
