/*
 * Backs the stations tab: it fetches search results from the search model, shows them as
 * SearchItem rows, and turns keyboard and mouse input into selection, playback, favorite and
 * history actions. At runtime it subscribes to the search model's update stream. Query updates and
 * unlisted messages rerun the search and replace Items wholesale, while favorite and state
 * messages patch the matching existing rows by station id. The parameterless constructor fills the
 * list with mock stations from designer models and creates no subscription.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.Streaming.Events;
using Screamer.Core.Services.Tasks;
using Screamer.Core.Ui.ApplicationModels.Favorites;
using Screamer.Core.Ui.ApplicationModels.Favorites.Events;
using Screamer.Core.Ui.ApplicationModels.Search;
using Screamer.Core.Ui.ApplicationModels.Search.Events;
using Screamer.Core.Ui.ApplicationModels.Streaming;
using Screamer.Core.Ui.ApplicationModels.Tabs;
using Screamer.Core.Ui.ApplicationModels.UserStations;
using Screamer.Ui.Desktop.ApplicationModels.Windowing;
using Screamer.Ui.Desktop.Assets.Fonts;
using Screamer.Ui.Desktop.Views.DesignTime;
using WindowState = System.Windows.WindowState;

namespace Screamer.Ui.Desktop.Views.Tabs.Search;

public class SearchViewModel : ObservableObject, ITabViewModel
{
    private readonly IFavoriteModel favoriteModel;
    private readonly ISearchModel searchModel;
    private readonly IStreamModel streamModel;
    private readonly IUserStationModel userStationModel;
    private readonly IWindowModel windowModel;
    private readonly IUiMarshaler uiMarshaler;
    /// <summary>
    /// Stays null when the parameterless constructor is used, which is why Dispose calls it with a
    /// null-conditional.
    /// </summary>
    private readonly CompositeDisposable subscriptions;

    private bool disposed;
    private SearchItem selectedItem;

    /// <summary>
    /// Every dependency here is a designer or null implementation, and the three fixed rows cover
    /// favorite and non-favorite, inactive and active styling.
    /// </summary>
    public SearchViewModel()
    {
        favoriteModel = new DesignerFavoriteModel();
        searchModel = new DesignerSearchModel();
        streamModel = new DesignerStreamModel();
        userStationModel = new DesignerUserStationModel();
        windowModel = new DesignerWindowModel();
        uiMarshaler = new NullUiMarshaler();

        Items = new BindingList<SearchItem>
        {
            new(
                favoriteModel,
                searchModel,
                userStationModel,
                windowModel,
                this,
                new MockStation("1.FM Amsterdam Trance Radio", new[] { "Dance Music", "Trance" }),
                true,
                StreamSessionState.Inactive
            ),
            new(
                favoriteModel,
                searchModel,
                userStationModel,
                windowModel,
                this,
                new MockStation("Deep Mix Moscow Radio", new[] { "Downtempo and Lounge", "Russia" }),
                true,
                StreamSessionState.Active
            ),
            new(
                favoriteModel,
                searchModel,
                userStationModel,
                windowModel,
                this,
                new MockStation("Soma FM - Drone zone", new[] { "Downtempo and Lounge" }),
                false,
                StreamSessionState.Inactive
            )
        };
    }

    public SearchViewModel(
        IFavoriteModel favoriteModel,
        ISearchModel searchModel,
        IStreamModel streamModel,
        IUserStationModel userStationModel,
        IWindowModel windowModel,
        IUiMarshaler uiMarshaler,
        ILogger<SearchViewModel> logger
    )
    {
        this.favoriteModel = favoriteModel;
        this.searchModel = searchModel;
        this.streamModel = streamModel;
        this.userStationModel = userStationModel;
        this.windowModel = windowModel;
        this.uiMarshaler = uiMarshaler;

        Items = new BindingList<SearchItem>();

        subscriptions = new CompositeDisposable(
            searchModel
                .WhenUpdated
                .ObserveOnSynchronizationContext()
                .SubscribeAsync(async message =>
                {
                    // Favorite and state messages patch rows in place, while query updates and any
                    // unlisted message type rerun a search that replaces Items.
                    switch (message)
                    {
                        case FavoriteAdded e:
                            UpdateFavorite(e.StationId, true);

                            // After marking the row, the search is rerun only when the current
                            // query is blank. With a non-blank query, the row update alone is
                            // used.
                            var query = searchModel.CurrentQuery;
                            if (string.IsNullOrWhiteSpace(query))
                            {
                                await PerformSearch(query);
                            }

                            break;
                        // Removing a favorite only clears the flag on matching rows and triggers
                        // no new search.
                        case FavoriteRemoved e:
                            UpdateFavorite(e.StationId, false);
                            break;
                        case SearchQueryUpdated e:
                            await PerformSearch(e.Query);
                            break;
                        case StateChanged e:
                            UpdateState(e.Context);
                            break;
                        default:
                            await PerformSearch(searchModel.CurrentQuery);
                            break;
                    }
                })
        );

        // The initial load runs through SafeTask with the logger and the task is discarded, so the
        // constructor returns before any results arrive.
        _ = SafeTask.Run(() => PerformSearch(searchModel.CurrentQuery), logger);
    }

    public BindingList<SearchItem> Items { get; private set; }

    public SearchItem SelectedItem
    {
        get => selectedItem;
        set
        {
            // Reassigning the same row raises no notification. PerformSearch does not reset this
            // value, so after a new search it can refer to a row that is no longer in Items.
            if (!ReferenceEquals(selectedItem, value))
            {
                selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }
    }

    public string DisplayName { get; } = "Stations";

    public string Icon { get; } = IcoMoon.Feed;

    public Tab Tab { get; } = new(TabType.Stations);

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Repeated calls are no-ops, so the subscription is released at most once.
        if (disposed)
        {
            return;
        }

        if (disposing)
        {
            subscriptions?.Dispose();
        }

        disposed = true;
    }

    public void KeyDown(KeyEventArgs eventArgs)
    {
        // Only the exact Control modifier is ignored; combinations such as Control plus Shift fail
        // this equality check and fall through.
        if (Keyboard.Modifiers == ModifierKeys.Control)
        {
            return;
        }

        if (SelectedItem is null)
        {
            return;
        }

        switch (eventArgs.Key)
        {
            // Enter connects to the selected station, and F toggles its favorite without awaiting
            // the returned task.
            case Key.Return:
                streamModel.ConnectToStation(SelectedItem.Station);
                break;
            case Key.F:
                SelectedItem?.ToggleFavorite();
                break;
        }
    }

    public void CategoryClicked(string category)
    {
        Guard.IsNotNullOrWhiteSpace(category);

        // If the formatted query matches the current one, nothing is resubmitted. A blank category
        // makes the guard throw before formatting.
        var query = Tag.FormatQuery(category);
        if (query == searchModel.CurrentQuery)
        {
            return;
        }

        searchModel.SearchQuery(query, false);
    }

    public void MouseDownOnItem(MouseButtonEventArgs eventArgs)
    {
        Guard.IsNotNull(eventArgs);

        // A middle click on a row clears the selection instead of acting on the row.
        if (eventArgs.ChangedButton == MouseButton.Middle)
        {
            SelectedItem = null;
            return;
        }

        // Only a click count of exactly two connects to the station; single and triple clicks do
        // nothing here.
        if (eventArgs.ClickCount == 2)
        {
            StationSelected();
        }
    }

    public void MouseDownOutsideItem(MouseButtonEventArgs eventArgs)
    {
        Guard.IsNotNull(eventArgs);

        // Clicking empty space clears the selection, and then the extra mouse buttons are checked
        // for history navigation.
        SelectedItem = null;

        MouseHistory(eventArgs);
    }

    private void MouseHistory(MouseButtonEventArgs eventArgs)
    {
        Guard.IsNotNull(eventArgs);

        // The two checks are independent, so with both extra buttons pressed the model goes back
        // and then forward.
        if (eventArgs.XButton1 == MouseButtonState.Pressed)
        {
            searchModel.GoBack();
        }

        if (eventArgs.XButton2 == MouseButtonState.Pressed)
        {
            searchModel.GoForward();
        }
    }

    private void StationSelected()
    {
        if (SelectedItem is not null)
        {
            streamModel.ConnectToStation(SelectedItem.Station);
        }
    }

    private async Task PerformSearch(string query)
    {
        Guard.IsNotNull(query);

        // Results are fetched first. The list is then rebuilt inside the UI marshaler, so the new
        // BindingList is created and announced there.
        var results = await searchModel.GetSearchResults(query);

        await uiMarshaler.Invoke(
            () =>
            {
                // Items is replaced rather than edited, so bindings see the change through the
                // Items property notification. Each row takes its favorite and state flags from
                // its result.
                Items = new BindingList<SearchItem>(
                    results
                        .Select(r => new SearchItem(
                            favoriteModel,
                            searchModel,
                            userStationModel,
                            windowModel,
                            this,
                            r.Station,
                            r.IsFavorite,
                            r.State
                        ))
                        .ToList()
                );

                OnPropertyChanged(nameof(Items));

                return Task.CompletedTask;
            }
        );
    }

    private void UpdateFavorite(string stationId, bool isFavorite)
    {
        // Every row with a matching station id is updated, and nothing happens when none match.
        foreach (var item in Items.Where(x => x.Station.Id == stationId))
        {
            item.Favorite = isFavorite;
        }
    }

    private void UpdateState(StreamContext context)
    {
        // Rows are matched by the station carried in the stream context and take that session's
        // state, which recolors them through PlayerState.
        foreach (var item in Items.Where(x => x.Station.Id == context.Station.Id))
        {
            item.PlayerState = context.Session.State;
        }
    }
}
