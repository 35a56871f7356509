using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Screamer.Core.Models;
using Screamer.Core.Services.AlbumArt;
using Screamer.Core.Services.Api;
using StationHealth = Screamer.Core.Services.Api.Models.StationHealth;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Endpoints;
using Screamer.Core.Services.Stations.Commands;
using Screamer.Core.Services.Stations.Events;
using Screamer.Core.Services.Stations.Models;
using Screamer.Core.Services.Stations.Providers.Api;
using Screamer.Core.Services.Stations.Providers.Presets;
using Screamer.Core.Services.Stations.Providers.UserStations;
using Screamer.Core.Services.Stations.Providers.UserStations.Models;

namespace Screamer.Tests.Core;

/// <summary>
/// The core services as the program composes them, against the stand-in server.
/// </summary>
public class StandInServerTests(StandInServerFixture server) : IClassFixture<StandInServerFixture>
{
	[Fact]
	public async Task The_station_list_updates_in_full_then_by_delta_and_the_program_finds_its_stations()
	{
		await using var host = await TestHost.StartAsync(settings: server.Settings);
		var api = host.Get<ApiStationProvider>();
		var stations = host.Get<IStationProvider>();
		await TestHost.WaitUntil(() => api.Stations.Count == 7);
		Assert.Contains(stations.Stations, s => s.Id == "api-alpha" && s.Title == "Alpha Stand-in Radio");

		Assert.Equal(StationUpdateResult.Updated, await api.UpdateStationsAsync(true));

		Assert.Contains(stations.Stations, s => s.Id == "api-foxtrot");
		Assert.Equal(2, stations.Stations.Single(s => s.Id == "api-alpha").Sources.Count);
	}

	[Fact]
	public async Task The_station_api_down_leaves_the_list_as_it_was_and_reports_failure()
	{
		var contentRoot = TestHost.NewContentRoot();
		await using (var host = await TestHost.StartAsync(contentRoot, settings: server.Settings))
		{
			await TestHost.WaitUntil(() => host.Get<ApiStationProvider>().Stations.Count == 7);
		}

		await using (var host = await TestHost.StartAsync(contentRoot))
		{
			var completed = host.Get<IDispatcherObserver>().WhenEvent<StationUpdateCompleted>()
				.FirstAsync(e => e.RequestedByUser).Timeout(TimeSpan.FromSeconds(10)).ToTask();

			await host.Get<IDispatcher>().Execute(new UpdateStations(true));

			Assert.Equal(StationUpdateResult.Failed, (await completed).Result);
			Assert.Equal(7, host.Get<ApiStationProvider>().Stations.Count);
		}
	}

	[Fact]
	public async Task The_presets_list_arrives_and_is_read_from_its_cache_in_the_next_run()
	{
		var contentRoot = TestHost.NewContentRoot();
		await using (var host = await TestHost.StartAsync(contentRoot, settings: server.Settings))
		{
			await TestHost.WaitUntil(() => host.Get<PresetsProvider>().Stations.Count == 3);
		}

		Assert.True(File.Exists(Path.Combine(contentRoot, "Presets._json")));
		await using (var host = await TestHost.StartAsync(contentRoot))
		{
			Assert.Contains(host.Get<PresetsProvider>().Stations, s => s.Id == "preset:preset-golf");
		}
	}

	[Fact]
	public async Task A_saved_user_station_is_there_after_a_restart()
	{
		var contentRoot = TestHost.NewContentRoot();
		var station = new UserStation("My Station", null, ["mine"], [server.Url("streams/alpha")]);
		await using (var host = await TestHost.StartAsync(contentRoot))
		{
			host.Get<UserStationProvider>().SaveStation(station);
			// Saving waits for a pause in the changes.
			await TestHost.WaitUntil(() => File.Exists(Path.Combine(contentRoot, "UserStations.json")));
		}

		await using (var host = await TestHost.StartAsync(contentRoot))
		{
			var found = Assert.Single(host.Get<IStationProvider>().Stations, s => s.Id == station.Id);
			Assert.Equal("My Station", found.Title);
			Assert.True(found.IsEditable);
		}
	}

	[Theory]
	[InlineData("playlists/bravo.pls", "streams/bravo")]
	[InlineData("playlists/charlie.m3u", "streams/charlie")]
	[InlineData("playlists/delta.asx", "streams/delta")]
	[InlineData("playlists/echo.txt", "streams/echo")]
	public async Task A_playlist_address_resolves_to_the_stream_it_names(string playlist, string stream)
	{
		await using var host = await TestHost.StartAsync(settings: server.Settings);
		var context = host.Get<IStreamContextFactory>().Create(new Station([server.Url(playlist)]));

		var endpoint = await host.Get<IEndpointResolver>().ResolveAsync(context, server.Url(playlist), CancellationToken.None);

		Assert.Equal(server.Url(stream), Assert.Single(endpoint.ResolvedEndpoints));
	}

	[Fact]
	public async Task An_audio_address_resolves_to_itself()
	{
		await using var host = await TestHost.StartAsync(settings: server.Settings);
		var context = host.Get<IStreamContextFactory>().Create(new Station([server.Url("streams/alpha")]));

		var endpoint = await host.Get<IEndpointResolver>().ResolveAsync(context, server.Url("streams/alpha"), CancellationToken.None);

		Assert.Equal("audio/mpeg", endpoint.ContentType);
		Assert.Empty(endpoint.ResolvedEndpoints);
	}

	[Fact]
	public async Task Album_art_is_found_for_a_track_and_its_image_read()
	{
		await using var host = await TestHost.StartAsync(settings: server.Settings);
		var provider = host.Get<IAlbumArtProvider>();

		var references = await provider.GetAlbumArtAsync(new Track("Artist", "Song"));
		var image = await provider.ReadImageAsync(references[0]);

		Assert.Equal(3, references.Count);
		Assert.Equal("image/png", image!.ContentType);
		Assert.True(image.Content.Length > 0);
	}

	[Fact]
	public async Task A_station_health_report_reaches_the_server()
	{
		await using var host = await TestHost.StartAsync(settings: server.Settings);
		var health = new StationHealth([server.Url("streams/alpha")], [server.Url("streams/offline")]);

		await host.Get<GetStationApi>()().PostStationHealthAsync("alpha", health);

		var post = Assert.Single(server.Recorder.Health, p => p.StationId == "alpha");
		Assert.Contains("streams/offline", post.Body.ToString());
	}
}
