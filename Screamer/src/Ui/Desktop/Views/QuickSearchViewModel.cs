/*
 * Backs a search box: the search model receives the text as a live query, and the hint and
 * clear-button visibility follow the text. SearchText raises no change notification itself, so
 * each code path that writes it raises SearchText, ClearSearchVisible and SearchHintVisible by
 * hand. Queries changed elsewhere arrive on the model's update stream, are moved onto the UI
 * synchronization context and are copied into SearchText. Return submits a non-blank query, Up or
 * Down moves focus to the results, and clearing empties the text and puts focus back on the box.
 * Dispose ends the update subscription.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Screamer.Core.Ui.ApplicationModels.Search;
using Screamer.Core.Ui.ApplicationModels.Search.Events;
using Screamer.Ui.Desktop.ApplicationModels.Windowing;

namespace Screamer.Ui.Desktop.Views;

public sealed class QuickSearchViewModel : ObservableObject, IDisposable
{
    private readonly bool designerMode;
    private readonly CompositeDisposable subscriptions;

    private readonly ISearchModel searchModel;
    private readonly IWindowModel windowModel;

    private bool disposed;

    public AsyncRelayCommand ClearSearchCommand { get; }

    public AsyncRelayCommand FocusSearchCommand { get; }

    public RelayCommand SearchChangedCommand { get; }

    public string SearchText { get; set; } = string.Empty;

    /// <summary>
    /// In designer mode this and ClearSearchVisible are both visible whatever the text is;
    /// otherwise exactly one of the two is visible, depending on whether SearchText is blank.
    /// </summary>
    public Visibility SearchHintVisible => (designerMode || String.IsNullOrWhiteSpace(this.SearchText) == true).ToVisibility();

    public Visibility ClearSearchVisible => (designerMode || String.IsNullOrWhiteSpace(this.SearchText) != true).ToVisibility();

    /// <summary>
    /// designerMode is set only after the chained constructor has run. That constructor still
    /// subscribes unless DesignTimeConfiguration reports design mode.
    /// </summary>
    public QuickSearchViewModel() : this(new Screamer.Core.Ui.ApplicationModels.Search.DesignerSearchModel(), new DesignerWindowModel()) =>
        this.designerMode = true;

    public QuickSearchViewModel(ISearchModel searchModel,
                                IWindowModel windowModel)
    {
        this.searchModel = searchModel;
        this.windowModel = windowModel;

        this.ClearSearchCommand = new AsyncRelayCommand(this.ClearSearch);
        this.FocusSearchCommand = new AsyncRelayCommand(() => windowModel.FocusSearch());
        this.SearchChangedCommand = new RelayCommand(this.SearchChanged);

        // In design mode no subscription is made and subscriptions stays null, which Dispose
        // handles through the null-conditional call.
        if (Screamer.Ui.Desktop.Configuration.DesignTimeConfiguration.IsInDesignMode == true)
        {
            return;
        }

        this.subscriptions = new CompositeDisposable
        {
            // subscribe to query updates that is outside of SearchText
            // so we can update it and notify our subscribers.
            searchModel.WhenUpdated.OfType<SearchQueryUpdated>()
                       .Where(message => message.Query != this.SearchText)
                       .ObserveOnSynchronizationContext()
                       .Subscribe(message =>
            {
                // The Where filter drops updates whose query equals the current text, so the text
                // is reassigned and notifications are raised only when the query really differs.
                this.SearchText = message.Query;

                base.OnPropertyChanged(nameof(this.SearchText));
                base.OnPropertyChanged(nameof(this.ClearSearchVisible));
                base.OnPropertyChanged(nameof(this.SearchHintVisible));
            })
        };
    }

    public void Dispose()
    {
        // The disposed flag makes a second Dispose call do nothing.
        if (this.disposed == true)
        {
            return;
        }

        this.subscriptions?.Dispose();
        this.disposed = true;
    }

    private Task ClearSearch()
    {
        // This does not call SearchQuery itself. It only resets the text and visibilities, then
        // returns the focus task for the command to await.
        this.SearchText = string.Empty;

        base.OnPropertyChanged(nameof(this.SearchText));
        base.OnPropertyChanged(nameof(this.ClearSearchVisible));
        base.OnPropertyChanged(nameof(this.SearchHintVisible));

        return this.windowModel.FocusSearch();
    }

    public async Task SearchKeyDown(KeyEventArgs eventArgs)
    {
        Guard.IsNotNull(eventArgs);

        // Return with blank text does nothing. The arrow-key check below is independent of this
        // one.
        if (eventArgs.Key == Key.Return && String.IsNullOrWhiteSpace(this.SearchText) == false)
        {
            await this.searchModel.SearchSubmit(this.SearchText);
        }

        if (eventArgs.Key is Key.Up or Key.Down)
        {
            await this.windowModel.FocusSearchResults();
        }
    }

    private void SearchChanged()
    {
        base.OnPropertyChanged(nameof(this.ClearSearchVisible));
        base.OnPropertyChanged(nameof(this.SearchHintVisible));

        // Visibility is notified first, then the current text goes to the model as a query.
        this.searchModel.SearchQuery(this.SearchText, false);
    }
}
