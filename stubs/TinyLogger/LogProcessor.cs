// Stand-in for the TinyLogger logging library, written from its callers in Screamer.Core.Desktop.

using System.Collections.Concurrent;

namespace TinyLogger;

/// <summary>
/// Hands queued entries to every renderer, in order, on one background thread, so logging never
/// waits for a renderer's I/O (only for queue space when 1024 entries are waiting).
/// </summary>
internal sealed class LogProcessor : IDisposable
{
	private const int QueueCapacity = 1024;
	private static readonly TimeSpan DrainTimeout = TimeSpan.FromSeconds(10);

	private readonly BlockingCollection<TokenizedMessage> _queue = new(QueueCapacity);
	private readonly IReadOnlyList<ILogRenderer> _renderers;
	private readonly Thread _thread;

	public LogProcessor(IReadOnlyList<ILogRenderer> renderers)
	{
		_renderers = renderers;
		_thread = new Thread(Run)
		{
			IsBackground = true,
			Name = "TinyLogger",
		};
		_thread.Start();
	}

	public bool HasRenderers => _renderers.Count > 0;

	/// <summary>Queues an entry. Entries logged after disposal are dropped.</summary>
	public void Enqueue(TokenizedMessage message)
	{
		if (_queue.IsAddingCompleted)
			return;

		try
		{
			_queue.Add(message);
		}
		catch (InvalidOperationException)
		{
			// Disposed while adding.
		}
	}

	/// <summary>Stops taking entries, writes the queued ones and flushes every renderer.</summary>
	public void Dispose()
	{
		_queue.CompleteAdding();
		if (Thread.CurrentThread != _thread)
			_thread.Join(DrainTimeout);
	}

	private void Run()
	{
		try
		{
			foreach (var message in _queue.GetConsumingEnumerable())
			{
				foreach (var renderer in _renderers)
				{
					try
					{
						renderer.Render(message).GetAwaiter().GetResult();
					}
					catch (Exception failure)
					{
						InternalErrors.Report($"Renderer {renderer.GetType().FullName} failed", failure);
					}
				}

				if (_queue.Count == 0)
					FlushAll();
			}
		}
		finally
		{
			FlushAll();
		}
	}

	private void FlushAll()
	{
		foreach (var renderer in _renderers)
		{
			try
			{
				renderer.Flush().GetAwaiter().GetResult();
			}
			catch (Exception failure)
			{
				InternalErrors.Report($"Renderer {renderer.GetType().FullName} failed to flush", failure);
			}
		}
	}
}
