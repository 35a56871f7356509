/*
 * Connects the quick-search box to the search model and the window model. Edits reach the model
 * through SearchChangedCommand, which refreshes both visibility properties and calls
 * searchModel.SearchQuery with the current text. Query changes from the model arrive as
 * SearchQueryUpdated messages, which overwrite SearchText and raise notifications. Key presses and
 * commands send submission and focus requests to the two models. The model subscription is kept in
 * disposables and released by Dispose, and it is not created in design mode.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Toolkit.Diagnostics;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using Microsoft.Toolkit.Mvvm.Input;
using Screamer.Core.ApplicationModels;
using Screamer.Core.Messages.Events;
using Screamer.Windows.Core.ApplicationModels;

namespace Screamer.Windows.Views
{
    public sealed class QuickSearchViewModel : ObservableObject, IDisposable
    {
        private readonly bool designerMode;
        private readonly IDisposable disposables;
        private readonly ISearchModel searchModel;
        private readonly IWindowModel windowModel;
        private bool disposed;

        public string SearchText { get; set; } = string.Empty;

        public IAsyncRelayCommand ClearSearchCommand { get; }
        public IAsyncRelayCommand FocusSearchCommand { get; }
        public IRelayCommand SearchChangedCommand { get; }

        /// <summary>
        /// True when the text is empty or whitespace, or when the designer constructor was used, so
        /// the hint and the clear button both show in the designer; ClearSearchVisible below uses
        /// the inverse test with the same designer override.
        /// </summary>
        public Visibility SearchHintVisible => (designerMode || string.IsNullOrWhiteSpace(SearchText)).ToVisibility();

        public Visibility ClearSearchVisible => (designerMode || !string.IsNullOrWhiteSpace(SearchText)).ToVisibility();

        public QuickSearchViewModel()
            : this(new DesignerSearchModel(), new DesignerWindowModel())
        {
            designerMode = true;
        }

        public QuickSearchViewModel(ISearchModel searchModel, IWindowModel windowModel)
        {
            this.searchModel = searchModel;
            this.windowModel = windowModel;

            ClearSearchCommand = new AsyncRelayCommand(ClearSearch);
            FocusSearchCommand = new AsyncRelayCommand(() => windowModel.FocusSearch());
            SearchChangedCommand = new RelayCommand(SearchChanged);

            if (Configuration.DesignTimeConfiguration.IsInDesignMode)
            {
                return;
            }

            // Updates whose query already equals SearchText are dropped, so a query matching what
            // the box holds causes no text reset or extra notifications.
            disposables = new CompositeDisposable(
                searchModel.WhenUpdated
                    .OfType<SearchQueryUpdated>()
                    .Where(message => message.Query != this.SearchText)
                    .ObserveOnSynchronizationContext()
                    .Subscribe(
                        message =>
                        {
                            // The SearchText setter raises nothing itself, so the text and both
                            // visibility properties are announced by hand, here and in
                            // ClearSearch.
                            this.SearchText = message.Query;
                            this.OnPropertyChanged(nameof(this.SearchText));
                            this.OnPropertyChanged(nameof(this.ClearSearchVisible));
                            this.OnPropertyChanged(nameof(this.SearchHintVisible));
                        }));
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            // disposables stays null when the constructor returned early in design mode; the
            // disposed flag turns repeat calls into no-ops.
            disposables?.Dispose();
            disposed = true;
        }

        private Task ClearSearch()
        {
            SearchText = string.Empty;
            OnPropertyChanged(nameof(SearchText));
            OnPropertyChanged(nameof(ClearSearchVisible));
            OnPropertyChanged(nameof(SearchHintVisible));

            return windowModel.FocusSearch();
        }

        public async Task SearchKeyDown(KeyEventArgs eventArgs)
        {
            Guard.IsNotNull(eventArgs, nameof(eventArgs));

            // Return submits only non-blank text, Up or Down moves focus to the search results,
            // and other keys do nothing.
            if (eventArgs.Key == Key.Return && !String.IsNullOrWhiteSpace(SearchText))
            {
                await searchModel.SearchSubmit(SearchText);
            }

            if (eventArgs.Key == Key.Up || eventArgs.Key == Key.Down)
            {
                await windowModel.FocusSearchResults();
            }
        }

        private void SearchChanged()
        {
            OnPropertyChanged(nameof(ClearSearchVisible));
            OnPropertyChanged(nameof(SearchHintVisible));

            searchModel.SearchQuery(SearchText, false);
        }
    }
}
