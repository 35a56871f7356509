/*
 * View model for one station row in the search results. Its commands route to the favourite,
 * station, window and search models, and its brushes and visibilities are derived from a favourite
 * flag and a stream session state. SearchViewModel creates a fresh set of these on every search
 * and then patches Favorite and PlayerState in place as events arrive. The setters raise change
 * notifications for the derived properties, so bindings repaint colours and icons without the list
 * being rebuilt.
 */
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using Microsoft.Toolkit.Mvvm.Input;
using Screamer.Core.ApplicationModels;
using Screamer.Core.Models;

namespace Screamer.Windows.Views.Tabs.Search
{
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
            Windows.Core.ApplicationModels.IWindowModel windowModel,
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

            // Selection lives on the parent, so this command clears the selection for the whole
            // list, not just this row.
            ClearSelectionCommand = new RelayCommand(() => parent.SelectedItem = null);
            // Delete and Edit can run only when the station is editable.
            DeleteCommand = new AsyncRelayCommand(() => userStationModel.DeleteStation(station, true), () => station.IsEditable);
            EditCommand = new AsyncRelayCommand(() => windowModel.ShowEditStation(station), () => station.IsEditable);
            ToggleFavoriteCommand = new AsyncRelayCommand(ToggleFavorite);
            ToggleShowFavoritesOnlyCommand = new RelayCommand(() => searchModel.ToggleShowFavoritesOnly());
        }

        public IRelayCommand ClearSelectionCommand { get; }

        public IAsyncRelayCommand DeleteCommand { get; }

        public IAsyncRelayCommand EditCommand { get; }

        public IAsyncRelayCommand ToggleFavoriteCommand { get; }

        public IRelayCommand ToggleShowFavoritesOnlyCommand { get; }

        public Station Station { get; }

        /// <summary>
        /// Any state other than None, such as Active, paints the row GreenYellow.
        /// </summary>
        public System.Windows.Media.SolidColorBrush StationForeground => sessionState == StreamSessionState.None ?
                System.Windows.Media.Brushes.WhiteSmoke :
                System.Windows.Media.Brushes.GreenYellow;

        public System.Windows.Media.SolidColorBrush CategoryForeground => sessionState == StreamSessionState.None ?
                System.Windows.Media.Brushes.LightGray :
                System.Windows.Media.Brushes.GreenYellow;

        public Visibility FavoriteVisible => isFavorite.ToVisibility();

        public Visibility NotFavoriteVisible => (!isFavorite).ToVisibility();

        /// <summary>
        /// This is read live from the search model, and this class raises no change notification
        /// for it.
        /// </summary>
        public bool IsShowingFavoritesOnly => searchModel.ShowFavoritesOnly;

        public bool Favorite
        {
            get => isFavorite;

            set
            {
                // There is no equality check, so assigning the current value still raises both
                // notifications. Only the visibility properties are announced, not Favorite
                // itself.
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
        /// The local flag is not changed here. The row updates when the parent receives
        /// FavoriteAdded or FavoriteRemoved and sets Favorite.
        /// </summary>
        public Task ToggleFavorite() => favoriteModel.ToggleFavorite(Station);
    }
}
