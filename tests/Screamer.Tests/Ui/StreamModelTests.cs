/*
 * Drives the stream model end to end: each test starts a host with the shared server fixture's
 * settings, waits for audio to initialize, then connects to URLs or directory stations served by
 * that fixture. It then checks session state, persisted settings, log messages, notifications and
 * statistics. Tests that span two runs reuse one content root, so settings and statistics written
 * by the first host are read by the second. Waiting is done by polling through TestHost.WaitUntil,
 * except where play time must really accumulate.
 */
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Models;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Statistics;
using Screamer.Core.Services.Stations.Models;
using Screamer.Core.Ui.ApplicationModels;
using Screamer.Core.Ui.ApplicationModels.Autostop;
using Screamer.Core.Ui.ApplicationModels.Audio;
using Screamer.Core.Ui.ApplicationModels.Notifications;
using Screamer.Core.Ui.ApplicationModels.Streaming;

namespace Screamer.Tests.Ui;

/// <summary>
/// Playing stations through the program's stream model, against the stand-in server.
/// </summary>
public class StreamModelTests(StandInServerFixture server) : IClassFixture<StandInServerFixture>
{
	/// <summary>
	/// Returns only once the audio model reports initialization, so no test connects before audio
	/// is ready; a null content root leaves the choice to TestHost.StartAsync.
	/// </summary>
	private async Task<TestHost> StartAsync(string? contentRoot = null)
	{
		var host = await TestHost.StartAsync(contentRoot, settings: server.Settings);
		await TestHost.WaitUntil(() => host.Get<IAudioModel>().IsInitialized);
		return host;
	}

	[Fact]
	public async Task A_stopped_stream_resumes_at_the_next_start_at_the_volume_last_set_on_the_chosen_device()
	{
		// One content root for both hosts, so the second run reads what the first persisted.
		var contentRoot = TestHost.NewContentRoot();
		await using (var host = await StartAsync(contentRoot))
		{
			var streams = host.Get<IStreamModel>();
			var context = await streams.ConnectToUrl(server.Url("streams/alpha"));
			Assert.Equal(StreamSessionState.Active, streams.GetState());
			Assert.True(streams.CanStop());

			await streams.Stop();

			Assert.Equal(StreamSessionState.Inactive, context.Session.State);
			Assert.True(streams.CanResume());
			// Volume and auto-resume are set after stopping; the wait below makes sure 0.55 has
			// reached the device settings before the host is disposed.
			host.Get<IAudioModel>().SetVolume(0.55);
			host.Get<ISettings<UserSettings>>().Modify(s => s.Playback.AutoResumeOnStart = true);
			await TestHost.WaitUntil(() => host.Get<ISettings<DeviceSettings>>().Value.ApplicationState.Volume == 0.55);
		}

		// Started directly rather than through StartAsync, so the next assertion checks that audio
		// is already initialized when the host returns, without any waiting.
		await using (var host = await TestHost.StartAsync(contentRoot, settings: server.Settings))
		{
			// The audio has started before the stream model resumes.
			Assert.True(host.Get<IAudioModel>().IsInitialized);
			var streams = host.Get<IStreamModel>();
			await TestHost.WaitUntil(() => streams.GetState() == StreamSessionState.Active);

			var context = host.Get<IStreamContextFactory>().Latest;
			Assert.Equal(server.Url("streams/alpha"), streams.GetStreamUrl());
			// Compared to three decimal places.
			Assert.Equal(0.55, context.VolumeControl.Volume, 3);
			// Device 0 is BASS's "No sound".
			Assert.NotEqual(0, context.Features.GetRequiredFeature<PlaybackSession>().GetOutputDevice());
		}
	}

	[Fact]
	public async Task Connections_to_directory_stations_report_their_health()
	{
		await using var host = await StartAsync();
		var stations = host.Get<IStationProvider>();
		// The station list loads asynchronously; the lookups below use Single, which throws if the
		// station is absent, so the test waits for "api-offline" to appear first.
		await TestHost.WaitUntil(() => stations.Stations.Any(s => s.Id == "api-offline"));
		var streams = host.Get<IStreamModel>();

		// The first source fails and the second plays; then a station whose only source fails.
		await streams.ConnectToStation(stations.Stations.Single(s => s.Id == "api-fallback"));
		await streams.ConnectToStation(stations.Stations.Single(s => s.Id == "api-offline"));

		// Health reports are posted to the server and captured by its recorder; the bodies are
		// matched as raw text, so these assertions depend on the exact JSON property order and
		// formatting.
		await TestHost.WaitUntil(() => server.Recorder.Health.Any(p => p.StationId == "fallback") && server.Recorder.Health.Any(p => p.StationId == "offline"));
		Assert.Contains("streams/alpha\",\"healthy\":true", server.Recorder.Health.Last(p => p.StationId == "fallback").Body.ToString());
		Assert.Contains("streams/offline\",\"healthy\":false", server.Recorder.Health.Last(p => p.StationId == "offline").Body.ToString());
	}

	[Fact]
	public async Task Album_art_of_the_playing_track_is_found_and_cycles()
	{
		await using var host = await StartAsync();
		var streams = host.Get<IStreamModel>();
		await streams.ConnectToUrl(server.Url("streams/bravo"));
		await TestHost.WaitUntil(() => streams.HasTrackName());
		var albumArt = host.Get<IAlbumArtModel>();

		var image = await albumArt.GetAlbumArt();

		Assert.Equal("image/png", image!.ContentType);
		// After an image has been found, the test expects cycling to report success.
		Assert.True(albumArt.CycleAlbumArt());
	}

	[Fact]
	public async Task Startups_play_time_and_downloaded_bytes_are_counted_across_runs()
	{
		var contentRoot = TestHost.NewContentRoot();
		await using (var host = await StartAsync(contentRoot))
		{
			var streams = host.Get<IStreamModel>();
			await streams.ConnectToUrl(server.Url("streams/echo"));
			// A real delay lets play time and downloaded bytes build up. The second host should
			// then see 2 startups, at least 1 of play time, more than 16,000 bytes in total, and 0
			// bytes since its own start, because it plays nothing.
			await Task.Delay(1500);
			await streams.Stop();
		}

		await using (var host = await StartAsync(contentRoot))
		{
			var statistics = host.Get<ISettings<Statistics>>().Value;
			Assert.Equal(2, statistics.ApplicationStartups);
			Assert.True(statistics.PlayTime >= 1);
			Assert.True(statistics.DownloadedBytes > 16_000);
			Assert.Equal(0, statistics.DownloadedBytesSinceStart);
		}
	}

	[Fact]
	public async Task A_random_station_is_one_of_the_list()
	{
		await using var host = await StartAsync();
		var stations = host.Get<IStationProvider>();
		await TestHost.WaitUntil(() => stations.Stations.Count > 0);

		var context = await host.Get<IStreamModel>().ConnectToRandom();

		Assert.Contains(context.Station, stations.Stations);
	}

	[Fact]
	public async Task The_log_records_connecting_connected_and_the_track()
	{
		await using var host = await StartAsync();
		var messages = host.Get<ILogModel>().WhenMessage;
		// Both subscriptions exist before connecting so no message is missed; recording ends at
		// the first Track message, and the test fails if none arrives within 10 seconds.
		var track = messages.FirstAsync(m => m.MessageType == LogMessageType.Track).Timeout(TimeSpan.FromSeconds(10)).ToTask();
		var recorded = messages.TakeUntil(track.ToObservable()).ToList().ToTask();

		await host.Get<IStreamModel>().ConnectToUrl(server.Url("streams/charlie"));

		Assert.Equal("Charlie News - Top of the Hour", (await track).Message);
		Assert.Equal(
			[LogMessageType.Connecting, LogMessageType.Connected],
			(await recorded).Select(m => m.MessageType).Where(t => t is LogMessageType.Connecting or LogMessageType.Connected));
	}

	[Fact]
	public async Task Autostop_stops_playback_after_its_time()
	{
		await using var host = await StartAsync();
		var streams = host.Get<IStreamModel>();
		await streams.ConnectToUrl(server.Url("streams/delta"));

		// WaitUntil below polls until the 300 ms autostop has made the session Inactive.
		host.Get<IAutostopModel>().SetAutostop(TimeSpan.FromMilliseconds(300));

		await TestHost.WaitUntil(() => streams.GetState() == StreamSessionState.Inactive);
	}

	[Fact]
	public async Task Muting_arms_the_muted_autostop_and_turning_its_setting_off_disarms_it()
	{
		await using var host = await StartAsync();
		await host.Get<IStreamModel>().ConnectToUrl(server.Url("streams/delta"));
		var autostop = host.Get<IAutostopModel>();
		var userSettings = host.Get<ISettings<UserSettings>>();
		userSettings.Modify(s => s.Playback.AutoStopWhenMuted = true);

		host.Get<IAudioModel>().ToggleMute();
		// Armed means a stop time in the future; DateTime.MaxValue is the value the test treats as
		// disarmed.
		await TestHost.WaitUntil(() => autostop.StopAtTime > DateTime.Now && autostop.StopAtTime < DateTime.MaxValue);
		userSettings.Modify(s => s.Playback.AutoStopWhenMuted = false);

		await TestHost.WaitUntil(() => autostop.StopAtTime == DateTime.MaxValue);
	}

	[Fact]
	public async Task A_failed_connection_shows_a_notice_whose_restart_connects_again()
	{
		await using var host = await StartAsync();
		var notifications = host.Get<INotificationModel>();
		var streams = host.Get<IStreamModel>();
		await streams.ConnectToUrl(server.Url("streams/offline"));
		// Queries again on each call; SingleOrDefault throws if more than one "Restart" notice
		// exists.
		ConfirmActionNotification Restart() => notifications.Notifications.OfType<ConfirmActionNotification>().SingleOrDefault(n => n.ConfirmText == "Restart");
		await TestHost.WaitUntil(() => Restart() is not null);
		var notice = Restart();
		// Subscribed before the action runs, so the ConnectingToStation event it triggers is
		// caught.
		var connecting = streams.WhenUpdated.OfType<Screamer.Core.Services.Streaming.Events.ConnectingToStation>()
			.FirstAsync().Timeout(TimeSpan.FromSeconds(10)).ToTask();

		notice.Action();

		// The reconnect targets a station whose only source is the URL that failed.
		Assert.Equal(server.Url("streams/offline"), (await connecting).Context.Station.Sources.Single());
	}

	[Fact]
	public async Task An_error_logged_with_its_exception_becomes_a_notice()
	{
		await using var host = await StartAsync();
		var notices = host.Get<INotificationModel>();
		// Precondition: no error notice exists before the error is logged.
		Assert.DoesNotContain(notices.Notifications, n => n.DismissText == "Skip this error");

		host.Get<ILogger<StreamModelTests>>().LogError(new InvalidOperationException("broken"), "Something failed");

		await TestHost.WaitUntil(() => notices.Notifications.OfType<ConfirmActionNotification>().Any(n => n.DismissText == "Skip this error"));
		// The notice text is matched exactly, including its missing punctuation between the two
		// sentences.
		Assert.Contains(notices.Notifications, n => n.Message == "An internal error occurred Do you want to send the report right now?");
	}
}
