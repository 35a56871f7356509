/*
 * Keeps the stored usage statistics current. Host start counts a startup and resets the per-run
 * totals. Host stop adds the running time and any open play span. StateChanged events start or
 * close the play stopwatch. Changes go through Modify, except downloaded bytes, which are added to
 * Value directly under a lock.
 */
using System.Diagnostics;
using Microsoft.Extensions.Hosting;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Streaming.Events;

namespace Screamer.Core.Services.Statistics;

/// <summary>
/// Counts startups, running and playing time in seconds, and downloaded bytes.
/// </summary>
public sealed class StatisticsService(ISettings<Statistics> statistics) : IStatisticsService, IHostedService, IObserve<StateChanged>
{
	private const int KeptStartups = 10;

	private readonly Stopwatch _running = new();
	private readonly Stopwatch _playing = new();
	private readonly object _lock = new();

	public Task StartAsync(CancellationToken cancellationToken)
	{
		statistics.Modify(s =>
		{
			s.ApplicationStartups++;
			// Keeps the newest ten startups, oldest first: with ten stored, the appended eleventh
			// makes the list reversed, cut to ten and reversed back, which drops the oldest.
			s.LastStartups = s.LastStartups.Append(DateTime.UtcNow).Reverse().Take(KeptStartups).Reverse().ToList();
			s.PlayTimeSinceStart = 0;
			s.DownloadedBytesSinceStart = 0;
		});
		_running.Start();
		return Task.CompletedTask;
	}

	public Task StopAsync(CancellationToken cancellationToken)
	{
		// Closes an open play span first, so playing time up to shutdown is not lost.
		AddPlayTime();
		statistics.Modify(s => s.RunningTime += _running.Elapsed.TotalSeconds);
		_running.Reset();
		return Task.CompletedTask;
	}

	public void ReportDownloadedBytes(int byteCount)
	{
		// Counted without an update event: this runs for every piece of a stream.
		lock (_lock)
		{
			statistics.Value.DownloadedBytes += byteCount;
			statistics.Value.DownloadedBytesSinceStart += byteCount;
		}
	}

	public Task Handle(StateChanged message)
	{
		// Events from a context that is no longer the latest neither start nor stop the clock.
		if (!message.Context.IsLatest)
		{
			return Task.CompletedTask;
		}

		if (message.Context.Session.State == StreamSessionState.Active)
		{
			// Stopwatch.Start does nothing on a running stopwatch, so repeated Active events keep
			// the span going.
			_playing.Start();
		}
		else
		{
			AddPlayTime();
		}

		return Task.CompletedTask;
	}

	private void AddPlayTime()
	{
		// Reads and resets before saving; a stopwatch that never ran gives zero, and the write is
		// skipped.
		var seconds = _playing.Elapsed.TotalSeconds;
		_playing.Reset();
		if (seconds > 0)
		{
			statistics.Modify(s =>
			{
				s.PlayTime += seconds;
				s.PlayTimeSinceStart += seconds;
			});
		}
	}
}
