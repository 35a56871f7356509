using Screamer.Core.Configuration.Settings;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Stations.Models;
using Screamer.Core.Ui.ApplicationModels.Favorites;
using Screamer.Core.Ui.ApplicationModels.Notifications;
using Screamer.Core.Ui.ApplicationModels.Search;
using Screamer.Core.Ui.ApplicationModels.Tabs;
using Screamer.Core.Ui.ApplicationModels.UserStations;
using Screamer.Core.Ui.Configuration.Settings;
using Screamer.Core.Ui.Services.Migration.Commands;

namespace Screamer.Tests.Ui;

/// <summary>
/// Finding, favouring and keeping stations through the program's models.
/// </summary>
public class StationModelTests(StandInServerFixture server) : IClassFixture<StandInServerFixture>
{
	private async Task<TestHost> StartWithStationsAsync(string? contentRoot = null)
	{
		var host = await TestHost.StartAsync(contentRoot, settings: server.Settings);
		await TestHost.WaitUntil(() => host.Get<IStationProvider>().Stations.Count >= 7);
		return host;
	}

	[Fact]
	public async Task A_tag_query_lists_its_stations_and_a_blank_query_or_the_favourites_filter_the_favourites()
	{
		await using var host = await StartWithStationsAsync();
		host.Get<ISettings<UserSettings>>().Modify(s => s.Favorites = ["api-bravo"]);
		var search = host.Get<ISearchModel>();

		Assert.Equal(7, (await search.GetSearchResults("Stand-in")).Count);
		var jazz = await search.GetSearchResults(Tag.FormatQuery("Jazz"));
		Assert.Contains(jazz, r => r.Station.Id == "api-bravo");
		Assert.All(jazz, r => Assert.Contains("Jazz", r.Station.Tags));
		// A blank query lists only the favourites, here the single api-bravo.
		Assert.Equal("api-bravo", Assert.Single(await search.GetSearchResults("")).Station.Id);
		// True means the filter is now on; the same query then narrows to the favourite.
		Assert.True(search.ToggleShowFavoritesOnly());

		var favourite = Assert.Single(await search.GetSearchResults("Stand-in"));
		Assert.Equal("api-bravo", favourite.Station.Id);
		Assert.True(favourite.IsFavorite);
	}

	[Fact]
	public async Task Typing_a_query_searches_it_after_a_pause_and_back_returns_to_the_last()
	{
		await using var host = await StartWithStationsAsync();
		var search = host.Get<ISearchModel>();

		search.SearchQuery("jazz", immediate: false);
		// The delayed query becomes current only after the pause, hence the wait; the immediate
		// one replaces it at once.
		await TestHost.WaitUntil(() => search.CurrentQuery == "jazz");
		search.SearchQuery("news", immediate: true);
		search.GoBack();

		// Checked straight after GoBack with no wait, so going back takes effect synchronously.
		Assert.Equal("jazz", search.CurrentQuery);
	}

	[Fact]
	public async Task Toggling_a_favourite_adds_and_removes_it()
	{
		await using var host = await StartWithStationsAsync();
		var favorites = host.Get<IFavoriteModel>();
		var station = host.Get<IStationProvider>().Stations.First(s => s.Id == "api-alpha");

		// ToggleFavorite returns true when it added the station and false when it removed it, and
		// the id is written to the user settings.
		Assert.True(await favorites.ToggleFavorite(station));
		Assert.True(favorites.IsFavorite(station));
		Assert.Contains("api-alpha", host.Get<ISettings<UserSettings>>().Value.Favorites);

		Assert.False(await favorites.ToggleFavorite(station));
		Assert.False(favorites.IsFavorite(station));
	}

	[Fact]
	public async Task A_station_of_ones_own_is_saved_edited_and_deleted_after_confirming()
	{
		await using var host = await TestHost.StartAsync();
		var model = host.Get<IUserStationModel>();
		var stations = host.Get<IStationProvider>();

		await model.SaveStation("Mine", new Uri("http://radio.test"), "rock, pop", server.Url("streams/alpha").ToString());
		var saved = Assert.Single(stations.Stations, s => s.Title == "Mine");
		// The overload taking an id edits that station and keeps its id; the new source replaces
		// the old one rather than being added to it.
		await model.SaveStation(saved.Id, "Mine Again", new Uri("http://radio.test"), "rock", server.Url("streams/bravo").ToString());
		var edited = Assert.Single(stations.Stations, s => s.Id == saved.Id);
		Assert.Equal("Mine Again", edited.Title);
		Assert.Equal([server.Url("streams/bravo")], edited.Sources);

		// With confirmation asked for, nothing is deleted until the notification's action runs;
		// the local function finds that notification by a message containing "delete".
		await model.DeleteStation(edited, askForConfirmation: true);
		var notices = host.Get<INotificationModel>();
		ConfirmActionNotification Confirmation() => notices.Notifications.OfType<ConfirmActionNotification>().SingleOrDefault(n => n.Message.Contains("delete"));
		await TestHost.WaitUntil(() => Confirmation() is not null);
		Assert.Contains(stations.Stations, s => s.Id == saved.Id);
		Confirmation().Action();

		// Deletion after confirming is not immediate, so the test polls until the station is gone.
		await TestHost.WaitUntil(() => stations.Stations.All(s => s.Id != saved.Id));
	}

	[Fact]
	public async Task Exported_favourites_are_imported_as_stations_of_ones_own()
	{
		// The export file lives in its own temporary folder, so the second host, with a fresh
		// content root, shares only that file with the first.
		var file = Path.Combine(TestHost.NewContentRoot(), "stations.json");
		await using (var host = await StartWithStationsAsync())
		{
			host.Get<ISettings<UserSettings>>().Modify(s => s.Favorites = ["api-alpha"]);
			await host.Get<IDispatcher>().Execute(new ExportStations(file));
		}

		await using (var host = await TestHost.StartAsync())
		{
			await host.Get<IDispatcher>().Execute(new ImportStations(file));

			// The imported station is the only editable one and keeps the exported title and
			// source.
			var imported = Assert.Single(host.Get<IStationProvider>().Stations, s => s.IsEditable);
			Assert.Equal("Alpha Stand-in Radio", imported.Title);
			Assert.Equal([server.Url("streams/alpha")], imported.Sources);
			await TestHost.WaitUntil(() => host.Get<INotificationModel>().Notifications.Any(n => n.Message == "imported 1 stations"));
		}
	}

	[Fact]
	public async Task Open_tabs_and_the_active_tab_are_restored_in_the_next_run()
	{
		var contentRoot = TestHost.NewContentRoot();
		await using (var host = await TestHost.StartAsync(contentRoot))
		{
			var tabs = host.Get<ITabModel>();
			await tabs.ShowTab(new Tab(TabType.Licenses));
			await tabs.CloseTab(new Tab(TabType.About));
			// A tab kind that this version does not know is left out.
			host.Get<ISettings<LocalAppSettings>>().Modify(s => s.OpenTabs = [.. s.OpenTabs, "Retired"]);
		}

		await using (var host = await TestHost.StartAsync(contentRoot))
		{
			var tabs = host.Get<ITabModel>();
			// Tabs are restored after start, so the test waits for an active tab before checking.
			await TestHost.WaitUntil(() => tabs.ActiveTab is not null);
			// The last tab shown becomes active again; comparing with a new Tab passes only
			// because Tab compares by value.
			Assert.Equal(new Tab(TabType.Licenses), tabs.ActiveTab);
			Assert.Contains(new Tab(TabType.Licenses), tabs.OpenTabs);
			Assert.DoesNotContain(new Tab(TabType.About), tabs.OpenTabs);
		}
	}
}
