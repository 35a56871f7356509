/*
 * Runs a station's stream through the program's host with the audio subsystem initialised, against
 * the test server that the whole class shares. ConnectAsync starts a host, creates a stream
 * context for a station built from server paths, and starts playback. The tests then check the
 * session's state, its format and track, the channel levels, stopping, the hand-over between a
 * station's sources, and the events raised for an unreachable stream. Because each test starts its
 * own host, the host is disposed at the end of every test.
 */
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using ManagedBass;
using Screamer.Core.Models;
using Screamer.Core.Models.ChannelLevels;
using Screamer.Core.Services.Audio;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Streaming.Events;

namespace Screamer.Tests.Audio;

/// <summary>
/// A station's stream through the program's BASS audio registrations, against the stand-in server.
/// </summary>
public class BassAudioTests(StandInServerFixture server) : IClassFixture<StandInServerFixture>
{
	/// <summary>
	/// The host is returned undisposed, so each caller takes ownership with `await using var _ =
	/// host`. The audio subsystem is initialised before the context is created and started, the
	/// same order the other tests follow.
	/// </summary>
	private async Task<(TestHost Host, StreamContext Context)> ConnectAsync(params string[] streams)
	{
		var host = await TestHost.StartAsync(settings: server.Settings);
		await host.Get<IAudioSubsystem>().Initialize();
		// Each path becomes an absolute address under the server's base address, kept in the given
		// order. The playlist test depends on this order, because it expects playback to move on
		// to the second source.
		var context = host.Get<IStreamContextFactory>().Create(new Station(streams.Select(server.Url).ToArray()));
		await context.PlaybackControl.StartAsync(CancellationToken.None);
		return (host, context);
	}

	[Fact]
	public async Task A_stream_connects_with_its_format_from_the_frames_and_its_track_from_the_metadata()
	{
		await using var host = await TestHost.StartAsync(settings: server.Settings);
		await host.Get<IAudioSubsystem>().Initialize();
		// Subscribing before the context is created and started means a TrackUpdated raised during
		// StartAsync is not missed. FirstAsync passes over updates whose track has no title yet,
		// and Timeout fails the test after ten seconds.
		var trackUpdated = host.Get<IDispatcherObserver>().WhenEvent<TrackUpdated>()
			.FirstAsync(e => e.Context.Session.Track.HasTitle())
			.Timeout(TimeSpan.FromSeconds(10)).ToTask();
		var context = host.Get<IStreamContextFactory>().Create(new Station([server.Url("streams/alpha")]));

		await context.PlaybackControl.StartAsync(CancellationToken.None);

		Assert.Equal(StreamSessionState.Active, context.Session.State);
		// The stand-in moves to the next title with each loop of its audio.
		Assert.Contains((await trackUpdated).Context.Session.Track.Title, new[] { "First Artist - Opening Song", "Second Artist - Middle Song", "Third Artist - Closing Song" });
		// The bitrate is waited for rather than asserted at once. WaitUntil fails the test if it
		// has not reached 128000 within ten seconds; only after that are the format, sample rate
		// and description checked.
		await TestHost.WaitUntil(() => context.Session.Bitrate == 128_000);
		Assert.Equal(StreamFormat.MPEG, context.Session.StreamFormat);
		Assert.Equal(44_100, context.Session.SampleRate);
		Assert.Equal("MP3", context.Session.StreamFormatDescription);
	}

	[Fact]
	public async Task Levels_move_while_playing()
	{
		var (host, context) = await ConnectAsync("streams/bravo");
		await using var _ = host;
		// The array starts as null and is passed by ref so GetCurrent can fill it. The wait ends
		// only when GetCurrent returns true and at least one channel is above zero.
		float[]? levels = null;

		await TestHost.WaitUntil(() => context.Features.GetRequiredFeature<IChannelLevelsFeature>().GetCurrent(ref levels) && levels!.Max() > 0);
	}

	[Fact]
	public async Task Stopping_ends_the_session_and_its_streams()
	{
		var (host, context) = await ConnectAsync("streams/charlie");
		await using var _ = host;
		var session = context.Features.GetRequiredFeature<PlaybackSession>();
		// The output handle is taken before stopping so that BASS can still be asked about it
		// after StopAsync. The decoding handle, read afterwards, is expected to be 0.
		var output = session.GetNativeStreamHandle();

		await context.PlaybackControl.StopAsync(CancellationToken.None);

		Assert.Equal(StreamSessionState.Inactive, context.Session.State);
		Assert.Equal(PlaybackState.Stopped, Bass.ChannelIsActive(output));
		Assert.Equal(0, session.GetDecodingStreamHandle());
	}

	[Fact]
	public async Task A_playlist_stream_that_ends_hands_on_to_the_next_source_of_the_station()
	{
		var (host, context) = await ConnectAsync("playlists/once.pls", "streams/bravo");
		await using var _ = host;
		var played = new List<float[]>();
		// The Subscribe callback may run on another thread, so the list is locked both while
		// blocks are added and while it is read below.
		using var samples = context.Features.GetRequiredFeature<PlaybackSession>().Samples.Subscribe(block => { lock (played) played.Add(block); });

		// One loop of the stand-in's audio lasts about five seconds.
		await TestHost.WaitUntil(() => context.Session.SourceUrl == server.Url("streams/bravo") && context.Session.State == StreamSessionState.Active);
		// When the first stream ends, none of its sound is played a second time: no block starts
		// with the samples that the block before it started with.
		lock (played)
		{
			// Each block is paired with the next one and their samples are zipped. A pair fails
			// the test when every compared sample is equal and at least one is nonzero, so silent
			// blocks are not counted as repeats. For example, [0.1, 0.2] followed by [0.1, 0.2]
			// fails, while [0, 0] followed by [0, 0] passes.
			Assert.DoesNotContain(played.Zip(played.Skip(1), (before, after) => before.Zip(after).ToArray()),
				common => common.Any(s => s.First != 0) && common.All(s => s.First == s.Second));
		}
	}

	[Fact]
	public async Task An_unreachable_stream_ends_in_connection_failed_and_stopped_playback()
	{
		await using var host = await TestHost.StartAsync(settings: server.Settings);
		await host.Get<IAudioSubsystem>().Initialize();
		var observer = host.Get<IDispatcherObserver>();
		// Both subscriptions are made before StartAsync so that events raised while starting are
		// caught. Each one fails after ten seconds.
		var failed = observer.WhenEvent<ConnectionFailed>().FirstAsync().Timeout(TimeSpan.FromSeconds(10)).ToTask();
		var stopped = observer.WhenEvent<StoppedPlayback>().FirstAsync().Timeout(TimeSpan.FromSeconds(10)).ToTask();
		var context = host.Get<IStreamContextFactory>().Create(new Station([server.Url("streams/offline")]));

		await context.PlaybackControl.StartAsync(CancellationToken.None);

		// Assert.Same ties both events to this exact context, not just to an equal one.
		Assert.Same(context, (await failed).Context);
		Assert.Same(context, (await stopped).Context);
		Assert.Equal(StreamSessionState.Inactive, context.Session.State);
	}
}
