using Microsoft.Extensions.DependencyInjection;
using Screamer.Core.Services.Api;
using Screamer.Core.Services.Api.Models;
using Screamer.Core.Services.Stations.Models;
using Screamer.Core.Services.Stations.Providers.Api;
using Screamer.Core.Services.Stations.Providers.Api.Models;

namespace Screamer.Tests.Core;

public class StationListTests
{
	private static Station ApiStation(string id, string title, DateTime updated) => new()
	{
		Id = id,
		Title = title,
		Updated = updated,
		Links = new StationLinks { Website = new Uri("http://radio.test/" + id) },
		Endpoints = [new Endpoint { Href = new Uri("http://radio.test/" + id + ".mp3") }],
	};

	[Fact]
	public void An_update_replaces_the_station_of_the_same_id_and_keeps_the_others()
	{
		var day = new DateTime(2026, 1, 1);
		var list = new LocalStationList([ApiStation("a", "Alpha", day), ApiStation("b", "Beta", day)]);

		var merged = new LocalStationList(list, [ApiStation("a", "Alpha Two", day.AddDays(1)), ApiStation("c", "Gamma", day.AddDays(1))]);

		Assert.Equal(["Alpha Two", "Beta", "Gamma"], merged.Stations.Select(s => s.Title));
		Assert.Equal(list.LastFullUpdate, merged.LastFullUpdate);
		Assert.True(merged.IsCorrectVersion());
	}

	[Fact]
	public async Task The_list_updates_in_full_at_start_then_by_delta_and_not_again_the_same_day()
	{
		var api = new FakeStationApi();
		api.All.Add(ApiStation("a", "Alpha", DateTime.UtcNow.AddDays(-3)));
		await using var host = await TestHost.StartAsync(services: s => s.AddSingleton<GetStationApi>(() => api));
		var provider = host.Get<ApiStationProvider>();

		// The program updates the list when it starts.
		await TestHost.WaitUntil(() => provider.Stations.Count == 1);
		Assert.Equal(StationUpdateResult.AlreadyUpToDate, await provider.UpdateStationsAsync(false));

		api.Updated.Add(ApiStation("b", "Beta", DateTime.UtcNow));
		Assert.Equal(StationUpdateResult.Updated, await provider.UpdateStationsAsync(true));

		Assert.Equal((1, 1), (api.AllCalls, api.UpdatedCalls));
		Assert.Equal(["api-a", "api-b"], provider.Stations.Select(s => s.Id).Order());
	}

	private sealed class FakeStationApi : IStationApi
	{
		public List<Station> All { get; } = [];
		public List<Station> Updated { get; } = [];
		public int AllCalls { get; private set; }
		public int UpdatedCalls { get; private set; }

		public Task<StationsResponse> GetAllStationsAsync()
		{
			AllCalls++;
			return Task.FromResult(new StationsResponse { Stations = All.ToList() });
		}

		public Task<StationsResponse> GetLatestStationsAsync() => throw new NotSupportedException();

		public Task<StationsResponse> GetUpdatedStationsAsync(DateTime? since)
		{
			UpdatedCalls++;
			return Task.FromResult(new StationsResponse { Stations = Updated.ToList() });
		}

		public Task<StationHealthResponse> PostStationHealthAsync(string stationId, StationHealth stationHealth) => throw new NotSupportedException();
	}
}
