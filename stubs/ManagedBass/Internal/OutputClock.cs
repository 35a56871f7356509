// Stand-in for the BASS audio library's .NET wrapper (ManagedBass), written from the callers in Screamer.Audio.BassAudio.
using System.Diagnostics;

namespace ManagedBass.Internal;

/// <summary>
/// The stand-in's sound card: one background thread that, every update period, pulls from each
/// playing channel the samples that have become due in real time. The samples go nowhere; the
/// newest second is kept for levels and ChannelGetData.
/// </summary>
static class OutputClock
{
	static readonly object Gate = new();
	static readonly List<Channel> Playing = [];
	static Thread? _thread;

	public static void Add(Channel channel)
	{
		lock (Gate)
		{
			if (!Playing.Contains(channel))
			{
				Playing.Add(channel);
			}

			if (_thread is null)
			{
				_thread = new Thread(Run) { IsBackground = true, Name = "BASS output" };
				_thread.Start();
			}

			Monitor.PulseAll(Gate);
		}
	}

	public static void Remove(Channel channel)
	{
		lock (Gate)
		{
			Playing.Remove(channel);
		}
	}

	static void Run()
	{
		while (true)
		{
			Channel[] playing;
			lock (Gate)
			{
				while (Playing.Count == 0)
				{
					Monitor.Wait(Gate);
				}

				playing = Playing.ToArray();
			}

			var timestamp = Stopwatch.GetTimestamp();
			foreach (var channel in playing)
			{
				channel.Pump(timestamp);
			}

			Thread.Sleep(Bass.GetConfig(Configuration.UpdatePeriod));
		}
	}
}
