/*
 * Backs the Stations tab, rebuilding Items from the search model's results on query changes and
 * other updates. It patches favourite flags and playback states in place for the corresponding
 * events. Each rebuild assigns a new BindingList and raises PropertyChanged for Items instead of
 * editing the old list. User input arriving through SearchView becomes station connections,
 * favourite toggles, category searches and history navigation. The parameterless constructor wires
 * designer models and three mock rows. The model-taking constructor subscribes to updates and
 * starts an initial search.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Toolkit.Diagnostics;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using Screamer.Windows.Resources.Fonts;
using Screamer.Windows.Views.DesignTime;
using Screamer.Core;
using Screamer.Core.ApplicationModels;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.Streaming.Events;
using Screamer.Core.Services.Tasks;
using Screamer.Windows.Core.ApplicationModels;
using Screamer.Windows.Core;

namespace Screamer.Windows.Views.Tabs.Search
{
    public class SearchViewModel : ObservableObject, ITabViewModel, IDisposable
    {
        private readonly IFavoriteModel favoriteModel;
        private readonly ISearchModel searchModel;
        private readonly IStreamModel streamModel;
        private readonly IUserStationModel userStationModel;
        private readonly IWindowModel windowModel;
        private readonly IUiMarshaler uiMarshaler;
        private readonly IDisposable? disposables;
        private bool disposed;
        /// <summary>
        /// Assigned by the list binding and by commands that clear it; rebuilding Items does not
        /// reset it.
        /// </summary>
        private SearchItem? selectedItem;

        public BindingList<SearchItem> Items { get; private set; }

        public SearchItem? SelectedItem
        {
            get => selectedItem;

            set
            {
                // The comparison is by reference, so PropertyChanged fires only for a different
                // item or a change to or from null.
                if (selectedItem != value)
                {
                    selectedItem = value;
                    OnPropertyChanged(nameof(SelectedItem));
                }
            }
        }

        public string DisplayName { get; } = "Stations";

        public string Icon { get; } = IcoMoon.Feed;

        public Tab Tab { get; } = new Tab(TabType.Search);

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
                new SearchItem(favoriteModel, searchModel, userStationModel, windowModel, this, new MockStation("1.FM Amsterdam Trance Radio", new [] {"Dance Music", "Trance"}), true, StreamSessionState.None),
                new SearchItem(favoriteModel, searchModel, userStationModel, windowModel, this, new MockStation("Deep Mix Moscow Radio", new [] {"Downtemp and Lounge", "Russia"}), true, StreamSessionState.Active),
                new SearchItem(favoriteModel, searchModel, userStationModel, windowModel, this, new MockStation("Soma FM - Drone zone", new [] {"Downtemp and Lounge"}), false, StreamSessionState.None),
            };
        }

        public SearchViewModel(
            IFavoriteModel favoriteModel,
            ISearchModel searchModel,
            IStreamModel streamModel,
            IUserStationModel userStationModel,
            IWindowModel windowModel,
            IUiMarshaler uiMarshaler,
            ILogger<SearchViewModel> logger)
        {
            this.favoriteModel = favoriteModel;
            this.searchModel = searchModel;
            this.streamModel = streamModel;
            this.userStationModel = userStationModel;
            this.windowModel = windowModel;
            this.uiMarshaler = uiMarshaler;

            // The list stays empty until the first search completes.
            Items = [];

            disposables = new CompositeDisposable(
                searchModel.WhenUpdated
                           .ObserveOnSynchronizationContext()
                           .SubscribeAsync(async (message) =>
                            {
                                switch (message)
                                {
                                    case Screamer.Core.Messages.Events.FavoriteAdded added:
                                        // The row's flag is updated in place first. The list is
                                        // rebuilt as well only when the current query is blank.
                                        UpdateFavorite(added.StationId, true);
                                        string query = searchModel.CurrentQuery;
                                        if (string.IsNullOrWhiteSpace(query))
                                            await PerformSearch(query);
                                        break;

                                    case Screamer.Core.Messages.Events.FavoriteRemoved removed:
                                        UpdateFavorite(removed.StationId, false);
                                        break;

                                    case Screamer.Core.Messages.Events.SearchQueryUpdated queryUpdated:
                                        await PerformSearch(queryUpdated.Query);
                                        break;

                                    case StateChanged streamStateChanged:
                                        UpdateState(streamStateChanged.Context);
                                        break;

                                    // Any other update message re-runs the current query and
                                    // replaces the whole list.
                                    default:
                                        await PerformSearch(searchModel.CurrentQuery);
                                        break;
                                }
                            }
                           )
            );

            // The initial search runs without blocking the constructor, and the logger and a
            // Warning level are handed to SafeTask.
            SafeTask.Run(() => PerformSearch(searchModel.CurrentQuery), logger, LogLevel.Warning);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing false, nothing is released; only the flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
                disposables?.Dispose();

            disposed = true;
        }

        public void KeyDown(System.Windows.Input.KeyEventArgs eventArgs)
        {
            // The equality test matches Control held alone. For example, Ctrl+F returns here,
            // while Ctrl+Shift+F does not match and still reaches the switch.
            if (Keyboard.Modifiers == ModifierKeys.Control)
                return;

            if (SelectedItem is null)
                return;

            switch (eventArgs.Key)
            {
                // Return connects to the selected station, and F toggles its favourite without
                // awaiting the returned task. Other keys are ignored.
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
            // Guard throws for a null, empty or whitespace category.
            Guard.IsNotNullOrWhiteSpace(category, nameof(category));

            string query = Tag.FormatQuery(category);

            // Clicking the category already being searched does nothing, which avoids a redundant
            // query update.
            if (query == searchModel.CurrentQuery)
                return;

            searchModel.SearchQuery(query, true);
        }

        public void MouseDownOnItem(System.Windows.Input.MouseButtonEventArgs eventArgs)
        {
            Guard.IsNotNull(eventArgs, nameof(eventArgs));

            // A middle click only clears the selection. Otherwise only a ClickCount of exactly 2
            // connects, so a single or triple click does nothing here.
            if (eventArgs.ChangedButton == System.Windows.Input.MouseButton.Middle)
            {
                SelectedItem = null;
                return;
            }

            if (eventArgs.ClickCount == 2)
                StationSelected();
        }

        public void MouseDownOutsideItem(System.Windows.Input.MouseButtonEventArgs eventArgs)
        {
            Guard.IsNotNull(eventArgs, nameof(eventArgs));

            // Selection is cleared before back and forward buttons are checked.
            SelectedItem = null;
            MouseHistory(eventArgs);
        }

        private void MouseHistory(System.Windows.Input.MouseButtonEventArgs eventArgs)
        {
            Guard.IsNotNull(eventArgs, nameof(eventArgs));

            // Both buttons are tested independently, so if both are pressed, GoBack runs before
            // GoForward.
            if (eventArgs.XButton1 == System.Windows.Input.MouseButtonState.Pressed)
                searchModel.GoBack();

            if (eventArgs.XButton2 == System.Windows.Input.MouseButtonState.Pressed)
                searchModel.GoForward();
        }

        private void StationSelected()
        {
            if (SelectedItem is not null)
                streamModel.ConnectToStation(SelectedItem.Station);
        }

        /// <summary>
        /// Results are awaited first. The new list is built and announced inside
        /// uiMarshaler.Invoke, and every result gets a new SearchItem carrying its station,
        /// favourite flag and stream state.
        /// </summary>
        private async Task PerformSearch(string query)
        {
            Guard.IsNotNull(query, nameof(query));

            IReadOnlyList<SearchResult> results = await searchModel.GetSearchResults(query);

            await uiMarshaler.Invoke(() =>
            {
                Items = [.. results.Select(r => new SearchItem(favoriteModel, searchModel, userStationModel, windowModel, this, r.Station, r.IsFavorite, r.State))]; 
                OnPropertyChanged(nameof(Items));

                return Task.CompletedTask;
            });
        }

        private void UpdateFavorite(string stationId, bool isFavorite)
        {
            // Every row with the same station id is updated, and nothing happens if the station is
            // not in the current list.
            foreach (SearchItem? item in Items.Where(x => x.Station.Id == stationId))
                item.Favorite = isFavorite;
        }

        /// <summary>
        /// Each row whose station id matches the context's station takes that session's state,
        /// which recolours it through PlayerState.
        /// </summary>
        private void UpdateState(StreamContext context)
        {
            foreach (SearchItem? item in Items.Where(x => x.Station.Id == context.Station.Id))
                item.PlayerState = context.Session.State;
        }
    }
}
