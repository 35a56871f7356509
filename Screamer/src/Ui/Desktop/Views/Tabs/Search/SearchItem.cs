/*
 * Represents one station row in the search list and derives its display values from two mutable
 * flags: favorite and playback state. The Favorite and PlayerState setters store the flag and
 * raise change notifications only for the brushes and visibilities derived from it, which are what
 * bindings read. Commands forward to the injected models. Favorite toggling does not change the
 * local flag; SearchViewModel updates it later when it handles the favorite messages.
 */
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Screamer.Core.Models;
using Screamer.Core.Ui.ApplicationModels.Favorites;
using Screamer.Core.Ui.ApplicationModels.Search;
using Screamer.Core.Ui.ApplicationModels.UserStations;
using Screamer.Ui.Desktop.ApplicationModels.Windowing;

namespace Screamer.Ui.Desktop.Views.Tabs.Search;

public class SearchItem : ObservableObject
{
    private readonly IFavoriteModel favoriteModel;
    private readonly ISearchModel searchModel;

    private bool isFavorite;
    private StreamSessionState sessionState;

    public SearchItem(
        IFavoriteModel favoriteModel,
        ISearchModel searchModel,
        IUserStationModel userStationModel,
        IWindowModel windowModel,
        SearchViewModel parent,
        Station station,
        bool isFavorite,
        StreamSessionState sessionState
    )
    {
        this.favoriteModel = favoriteModel;
        this.searchModel = searchModel;

        this.isFavorite = isFavorite;
        this.sessionState = sessionState;
        Station = station;
        // Clears the selection by writing through the parent, so the parent's SelectedItem
        // notification fires.
        ClearSelectionCommand = new RelayCommand(() => parent.SelectedItem = null);
        // Delete and edit can only execute for stations marked editable, and the flag is read from
        // the station whenever CanExecute is queried.
        DeleteCommand = new AsyncRelayCommand(() => userStationModel.DeleteStation(station, true), () => station.IsEditable);
        EditCommand = new AsyncRelayCommand(() => windowModel.ShowEditStation(station), () => station.IsEditable);
        ToggleFavoriteCommand = new AsyncRelayCommand(ToggleFavorite);
        ToggleShowFavoritesOnlyCommand = new RelayCommand(() => searchModel.ToggleShowFavoritesOnly());
    }

    public RelayCommand ClearSelectionCommand { get; }
    public AsyncRelayCommand DeleteCommand { get; }
    public AsyncRelayCommand EditCommand { get; }
    public AsyncRelayCommand ToggleFavoriteCommand { get; }
    public RelayCommand ToggleShowFavoritesOnlyCommand { get; }
    public Station Station { get; }

    /// <summary>
    /// Any state other than Inactive highlights the row. For example, Active gives GreenYellow and
    /// Inactive gives WhiteSmoke.
    /// </summary>
    public SolidColorBrush StationForeground => sessionState != StreamSessionState.Inactive ? Brushes.GreenYellow : Brushes.WhiteSmoke;

    public SolidColorBrush CategoryForeground => sessionState != StreamSessionState.Inactive ? Brushes.GreenYellow : Brushes.LightGray;

    /// <summary>
    /// The two visibilities come from opposite values of the same flag, so they always switch
    /// together.
    /// </summary>
    public System.Windows.Visibility FavoriteVisible => isFavorite.ToVisibility();

    public System.Windows.Visibility NotFavoriteVisible => (!isFavorite).ToVisibility();

    /// <summary>
    /// Read live from the search model; this item raises no change notification for it.
    /// </summary>
    public bool IsShowingFavoritesOnly => searchModel.ShowFavoritesOnly;

    public bool Favorite
    {
        get => isFavorite;
        set
        {
            isFavorite = value;
            OnPropertyChanged(nameof(FavoriteVisible));
            OnPropertyChanged(nameof(NotFavoriteVisible));
        }
    }

    public StreamSessionState PlayerState
    {
        get => sessionState;
        set
        {
            sessionState = value;
            OnPropertyChanged(nameof(StationForeground));
            OnPropertyChanged(nameof(CategoryForeground));
        }
    }

    /// <summary>
    /// Only asks the favorite model to toggle. Favorite changes when SearchViewModel handles the
    /// resulting FavoriteAdded or FavoriteRemoved message.
    /// </summary>
    public System.Threading.Tasks.Task ToggleFavorite() => favoriteModel.ToggleFavorite(Station);
}
