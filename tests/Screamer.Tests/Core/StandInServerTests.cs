/*
 * Starts the program's host through TestHost against the class-shared test server. The tests cover
 * the station list update, an unreachable station API, the presets cache, saved user stations and
 * endpoint resolution. Several tests run two hosts one after another over the same content root.
 * The first host, given the server settings, writes files there; the second often starts without
 * those settings, so its outside addresses are TestHost's closed port, and it must read back what
 * the first host wrote.
 */
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Screamer.Core.Configuration;
using Screamer.Core.Models;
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
	public async Task The_station_list_updates_in_full_then_by_delta_not_again_the_same_day_and_the_program_finds_its_stations()
	{
		await using var host = await TestHost.StartAsync(settings: server.Settings);
		var api = host.Get<ApiStationProvider>();
		var stations = host.Get<IStationProvider>();
		// The first full update runs by itself after the host starts, giving 7 stations. A
		// non-forced update the same day then reports AlreadyUpToDate, while a forced one reports
		// Updated and brings api-foxtrot plus a second source for api-alpha.
		await TestHost.WaitUntil(() => api.Stations.Count == 7);
		Assert.Contains(stations.Stations, s => s.Id == "api-alpha" && s.Title == "Alpha Stand-in Radio");
		Assert.Equal(StationUpdateResult.AlreadyUpToDate, await api.UpdateStationsAsync(false));

		Assert.Equal(StationUpdateResult.Updated, await api.UpdateStationsAsync(true));

		Assert.Contains(stations.Stations, s => s.Id == "api-foxtrot");
		Assert.Equal(2, stations.Stations.Single(s => s.Id == "api-alpha").Sources.Count);
	}

	[Fact]
	public async Task The_station_api_down_leaves_the_list_as_it_was_and_reports_failure()
	{
		// The first host fills the station list from the server. The second host starts without
		// the server settings, so a forced update can only fail, and the 7 stations are expected
		// to stay.
		var contentRoot = TestHost.NewContentRoot();
		await using (var host = await TestHost.StartAsync(contentRoot, settings: server.Settings))
		{
			await TestHost.WaitUntil(() => host.Get<ApiStationProvider>().Stations.Count == 7);
		}

		await using (var host = await TestHost.StartAsync(contentRoot))
		{
			// Filtering on RequestedByUser keeps a completion from an automatic update at start
			// from being taken. The subscription is made before Execute.
			var completed = host.Get<IDispatcherObserver>().WhenEvent<StationUpdateCompleted>()
				.FirstAsync(e => e.RequestedByUser).Timeout(TimeSpan.FromSeconds(10)).ToTask();

			await host.Get<IDispatcher>().Execute(new UpdateStations(true));

			Assert.Equal(StationUpdateResult.Failed, (await completed).Result);
			Assert.Equal(7, host.Get<ApiStationProvider>().Stations.Count);
		}
	}

	[Theory]
	[InlineData("presets/version")]
	// The default version address serves the presets list itself.
	[InlineData("presets/presets-v2.json")]
	public async Task The_presets_list_arrives_and_is_read_from_its_cache_in_the_next_run(string versionPath)
	{
		var contentRoot = TestHost.NewContentRoot();
		var settings = server.Settings;
		// Settings returns a new dictionary on each read, so changing the version address here
		// affects only this test.
		settings[ScreamerVersionConfiguration.PresetsVersionUriKey] = server.Url(versionPath).ToString();
		await using (var host = await TestHost.StartAsync(contentRoot, settings: settings))
		{
			await TestHost.WaitUntil(() => host.Get<PresetsProvider>().Stations.Count == 3);
		}

		// The presets cache file must exist after the first run. The second host starts without
		// the server settings, so the preset can only come from that file.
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
		// The first station is saved and waited on until the file is written. The second is saved
		// just before the host is disposed, which checks the save made on closing.
		var station = new UserStation("My Station", null, ["mine"], [server.Url("streams/alpha")]);
		var closingStation = new UserStation("Closing Station", null, ["mine"], [server.Url("streams/bravo")]);
		await using (var host = await TestHost.StartAsync(contentRoot))
		{
			host.Get<UserStationProvider>().SaveStation(station);
			// Saving waits for a pause in the changes.
			await TestHost.WaitUntil(() => File.Exists(Path.Combine(contentRoot, "UserStations.json")));
			// A change with no pause before closing is saved on closing.
			host.Get<UserStationProvider>().SaveStation(closingStation);
		}

		await using (var host = await TestHost.StartAsync(contentRoot))
		{
			// Assert.Single with a predicate also checks that saving the second station did not
			// duplicate the first.
			var found = Assert.Single(host.Get<IStationProvider>().Stations, s => s.Id == station.Id);
			Assert.Equal("My Station", found.Title);
			Assert.True(found.IsEditable);
			Assert.Contains(host.Get<IStationProvider>().Stations, s => s.Id == closingStation.Id);
		}
	}

	[Fact]
	public async Task A_playlist_address_resolves_to_the_stream_it_names()
	{
		await using var host = await TestHost.StartAsync(settings: server.Settings);
		var context = host.Get<IStreamContextFactory>().Create(new Station([server.Url("playlists/bravo.pls")]));

		// Resolving the playlist address reads the playlist and returns the stream it names as the
		// only resolved endpoint.
		var endpoint = await host.Get<IEndpointResolver>().ResolveAsync(context, server.Url("playlists/bravo.pls"), CancellationToken.None);

		Assert.Equal(server.Url("streams/bravo"), Assert.Single(endpoint.ResolvedEndpoints));
	}

	[Fact]
	public async Task An_audio_address_resolves_to_itself()
	{
		await using var host = await TestHost.StartAsync(settings: server.Settings);
		var context = host.Get<IStreamContextFactory>().Create(new Station([server.Url("streams/alpha")]));

		var endpoint = await host.Get<IEndpointResolver>().ResolveAsync(context, server.Url("streams/alpha"), CancellationToken.None);

		// An address that is already audio carries its content type and resolves to no further
		// addresses.
		Assert.Equal("audio/mpeg", endpoint.ContentType);
		Assert.Empty(endpoint.ResolvedEndpoints);
	}
}
