/*
 * A publisher that accepts entries at once and hands them to an inner publisher later, from a
 * background loop. PublishAsync queues the entries and starts a loop if none is pending. The loop
 * waits PublishInterval, then drains the queue in batches. When a batch fails, the loop requeues
 * entries that have attempts left, schedules a fresh loop and stops.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Screamer.Core.Services.Tasks;

namespace Screamer.Core.Infrastructure.Logging.Fenvania
{
	public class ThrottledLogPublisher : ILogPublisher
	{
		private readonly ILogPublisher _innerLogPublisher;
		private readonly ILogger<ThrottledLogPublisher> _logger;
		/// <summary>
		/// Item2 counts how many publish attempts have already failed for the entry.
		/// </summary>
		private readonly ConcurrentQueue<Tuple<LogEntry, int>> _pendingEntries = new ConcurrentQueue<Tuple<LogEntry, int>>();
		/// <summary>
		/// Static, so this counter is shared by every instance in the process.
		/// </summary>
		private static int _runningTasksCount;

		private int _maxBatchSize = 100;
		private int _publishAttempts = 5;
		private TimeSpan _publishInterval = TimeSpan.FromSeconds(10);

		public ThrottledLogPublisher(ILogPublisher innerLogPublisher, ILogger<ThrottledLogPublisher> logger)
		{
			_innerLogPublisher = innerLogPublisher;
			_logger = logger;
		}

		public int MaxBatchSize
		{
			get => _maxBatchSize;
			init => _maxBatchSize = value;
		}

		public int PublishAttempts
		{
			get => _publishAttempts;
			init => _publishAttempts = value;
		}

		public TimeSpan PublishInterval
		{
			get => _publishInterval;
			init => _publishInterval = value;
		}

		public Task<bool> PublishAsync(IReadOnlyList<LogEntry> entries)
		{
			// Entries start at zero failed attempts, and the returned true only means they were
			// queued.
			foreach (var entry in entries)
			{
				_pendingEntries.Enqueue(new Tuple<LogEntry, int>(entry, 0));
			}

			StartBackgroundTaskIfNotRunning();
			return Task.FromResult(true);
		}

		private void StartBackgroundTaskIfNotRunning()
		{
			if (_runningTasksCount > 0)
			{
				return;
			}

			Interlocked.Increment(ref _runningTasksCount);
			SafeTask.Run(ProcessLoopAsync, _logger, LogLevel.Information, "Log publishing loop failed");
		}

		private async Task ProcessLoopAsync()
		{
			// The delay comes before the decrement, so entries arriving meanwhile join this loop
			// rather than starting another one.
			await Task.Delay(PublishInterval);
			Interlocked.Decrement(ref _runningTasksCount);

			while (_pendingEntries.IsEmpty == false)
			{
				var entries = TakeBatchFromQueue();
				var published = await _innerLogPublisher.PublishAsync(entries.Select(e => e.Item1).ToArray());

				if (!published)
				{
					RequeueFailedPublishAttempts(entries);
					StartBackgroundTaskIfNotRunning();
					return;
				}
			}
		}

		private List<Tuple<LogEntry, int>> TakeBatchFromQueue()
		{
			var entries = new List<Tuple<LogEntry, int>>();

			// With 250 pending and MaxBatchSize 100, successive calls yield 100, 100 and 50.
			while (_pendingEntries.IsEmpty == false && entries.Count < MaxBatchSize)
			{
				var dequeued = _pendingEntries.TryDequeue(out var entry);

				if (dequeued == false)
				{
					break;
				}

				entries.Add(entry);
			}

			return entries;
		}

		private void RequeueFailedPublishAttempts(IEnumerable<Tuple<LogEntry, int>> failedEntries)
		{
			// With PublishAttempts 5, an entry at 3 is requeued at 4, while one at 4 is dropped,
			// so each entry is sent at most five times.
			var entriesToRequeue = failedEntries.Where(e => e.Item2 + 1 < PublishAttempts);

			foreach (var entry in entriesToRequeue)
			{
				_pendingEntries.Enqueue(new Tuple<LogEntry, int>(entry.Item1, entry.Item2 + 1));
			}
		}
	}
}
