/*
 * Mirrors the tab model's open tabs as a bindable list of tab view models and keeps SelectedItem
 * in line with the model's active tab. On construction, and on every model update after it is
 * moved onto the UI synchronization context, view models are matched to tabs by Tab equality.
 * Matching view models are reused, missing ones are made by the factory, and stale ones are
 * removed and destroyed. Changes also flow back to the model: ActivateSelectedTab tells
 * event-aware tabs whether they are shown and asks the model to show the chosen tab, and a
 * middle-button release asks the model to close the matching tab.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using Screamer.Core.Ui.ApplicationModels.Tabs;
using Screamer.Core.Ui.ApplicationModels.UserStations;
using Screamer.Ui.Desktop.Configuration;
using Screamer.Ui.Desktop.Views.Tabs.About;
using Screamer.Ui.Desktop.Views.Tabs.AddStation;
using Screamer.Ui.Desktop.Views.Tabs.EditStation;
using Screamer.Ui.Desktop.Views.Tabs.Licenses;
using Screamer.Ui.Desktop.Views.Tabs.Log;
using Screamer.Ui.Desktop.Views.Tabs.Search;
using Screamer.Ui.Desktop.Views.Tabs.Settings;
using Screamer.Ui.Desktop.Views.Tabs.Welcome;

namespace Screamer.Ui.Desktop.Views.Tabs;

public sealed class TabViewModel : ObservableObject, IDisposable
{
    private readonly CompositeDisposable subscriptions;
    private readonly IViewModelFactory viewModelFactory;
    private readonly ITabModel tabModel;

    private bool disposed;
    
    private ITabViewModel selectedItem;

    public ITabViewModel SelectedItem { get => this.selectedItem; set => base.SetProperty(ref this.selectedItem, value); }

    /// <summary>
    /// This is computed from Items, so ReconcileTabs raises its change notification after each
    /// pass.
    /// </summary>
    public Visibility ShowTabs => this.Items.Count > 0
        ? Visibility.Visible
        : Visibility.Hidden;

    public BindingList<ITabViewModel> Items { get; } = new BindingList<ITabViewModel>();

    /// <summary>
    /// The designer constructor fills six fixed view models and makes no subscription, leaving
    /// subscriptions null for Dispose.
    /// </summary>
    public TabViewModel()
    {
        this.tabModel = new DesignerTabModel();
        this.viewModelFactory = new DesignerViewModelFactory();

        this.Items.AddRange(new List<ITabViewModel>
        {
            new WelcomeViewModel(),
            new SearchViewModel(),
            new LogViewModel(),
            new SettingsViewModel(),
            new AboutViewModel(),
            new LicensesViewModel(),
        });
    }

    public TabViewModel(IViewModelFactory viewModelFactory, ITabModel tabModel)
    {
        this.tabModel = tabModel;
        this.viewModelFactory = viewModelFactory;

        var openTabs = this.tabModel.OpenTabs;

        if (openTabs.Count > 0)
        {
            // An empty existing list means every open tab gets a new view model from the factory.
            // Tabs whose type maps to no view model are skipped.
            this.Items.AddRange(GetOrCreateTabs(viewModelFactory, Array.Empty<ITabViewModel>(), openTabs));
        }

        // If the active tab is null or has no view model, SelectedItem stays null.
        this.TrySelect(tabModel.ActiveTab);

        this.subscriptions = new CompositeDisposable
        {
            // synchronize dispatcher with ui thread
            this.tabModel.WhenUpdated.ObserveOnSynchronizationContext()
                       .Subscribe(_ => this.ReconcileTabs())
        };
    }

    public void Dispose()
    {
        if (this.disposed == true)
        {
            return;
        }

        this.subscriptions?.Dispose();
        this.disposed = true;
    }

    public void TabMouseUp(ITabViewModel tabViewModel, MouseButtonEventArgs eventArgs)
    {
        Guard.IsNotNull(eventArgs);

        if (eventArgs.ChangedButton == MouseButton.Middle)
        {
            // CloseTab is called only when the model still lists this view model's tab. A null
            // view model or a tab that is already gone causes no call.
            var matchingTab = TabViewModel.FindMatchingTab(this.tabModel.OpenTabs, tabViewModel);
            if (matchingTab != null)
            {
                this.tabModel.CloseTab(matchingTab);
            }
        }
    }

    public void ActivateSelectedTab(ITabViewModel item)
    {
        if (item == null)
        {
            return;
        }

        // notify all tabs if they have become visible or hidden; no pun intended.
        foreach (var tabViewModel in this.Items.OfType<ITabViewModelWithEvents>())
        {
            // Only the chosen item is told true; every other event-aware tab is told false.
            tabViewModel.VisibilityChanged(tabViewModel == item);
        }

        // When the selection already matches the active tab, as it does after TrySelect, ShowTab
        // is not called again.
        if (item.Tab != this.tabModel.ActiveTab)
        {
            this.tabModel.ShowTab(item.Tab);
        }
    }

    /// <summary>
    /// Order: the item leaves the list, is told it is hidden, and is then handed to the factory's
    /// Destroy.
    /// </summary>
    private void RemoveTab(ITabViewModel item)
    {
        this.Items.Remove(item);
        
        if (item is ITabViewModelWithEvents viewModelWithEvents)
        {
            viewModelWithEvents.VisibilityChanged(false);
        }

        this.viewModelFactory.Destroy(item);
    }

    private void ReconcileTabs()
    {
        // activeTabs follows the model's order and reuses view models already in Items, so the
        // same tabs keep the same instances across updates.
        var activeTabs = new List<ITabViewModel>();
        foreach (var openTab in this.tabModel.OpenTabs)
        {
            var viewModel = TabViewModel.GetOrCreateTab(this.viewModelFactory, this.Items, openTab);
            if (viewModel != null)
            {
                activeTabs.Add(viewModel);
            }
        }

        // remove tab items
        foreach (var tabItem in this.Items.ToList())
        {
            // The loop runs over a ToList snapshot because RemoveTab changes Items.
            if (activeTabs.Contains(tabItem) == false)
            {
                this.RemoveTab(tabItem);
            }
        }

        // After the removals, Items holds only members of activeTabs, still in their old order.
        // This pass runs only when the counts differ. Example: Items [A,B] and model [B,C,A] give
        // i=0: move B to the front → [B,A]; i=1: Remove(C) is a no-op, insert C → [B,C,A]; i=2: A
        // already matches.
        if (this.Items.Count != activeTabs.Count)
        {
            for (var i = 0; i < activeTabs.Count; i++)
            {
                var viewModel = activeTabs[i];

                if (this.Items.Count <= i)
                {
                    this.Items.Add(viewModel);
                }
                else if (this.Items[i] != viewModel)
                {
                    this.Items.Remove(viewModel);
                    this.Items.Insert(i, viewModel);
                }
            }
        }

        // Selection follows the model's active tab; if that view model is already selected,
        // nothing is set.
        this.TrySelect(this.tabModel.ActiveTab);

        // notify view about visibility state changes.
        base.OnPropertyChanged(nameof(this.ShowTabs));
    }

    /// <summary>
    /// Returns true only when the selection changed. A null tab, a tab with no view model, or a
    /// view model that is already selected returns false.
    /// </summary>
    private bool TrySelect(Tab tab)
    {
        var viewModel = TabViewModel.FindMatchingViewModel(this.Items, tab);
        if (viewModel != null && this.SelectedItem != viewModel)
        {
            this.SelectedItem = viewModel;
            return true;
        }

        return false;
    }

    private static IReadOnlyList<ITabViewModel> GetOrCreateTabs(IViewModelFactory viewModelFactory,
                                                                IEnumerable<ITabViewModel> existingTabs,
                                                                IReadOnlyList<Tab> tabs)
    {
        var viewModels = new List<ITabViewModel>();

        foreach (var tab in tabs)
        {
            // Tabs for which no view model is made are left out, so the result can be shorter than
            // tabs.
            var viewModel = TabViewModel.GetOrCreateTab(viewModelFactory, existingTabs, tab);
            if (viewModel != null)
            {
                viewModels.Add(viewModel);
            }
        }

        return viewModels;
    }

    private static ITabViewModel GetOrCreateTab(IViewModelFactory viewModelFactory,
                                                IEnumerable<ITabViewModel> existingTabs,
                                                Tab tab)
    {
        // An existing match wins, so the factory is used only for tabs that have no view model
        // yet.
        var existingViewModel = TabViewModel.FindMatchingViewModel(existingTabs, tab);
        if (existingViewModel != null)
        {
            return existingViewModel;
        }

        // These type checks run before the TabType switch. Each add- or edit-station view model
        // gets its own tab instance plus services taken from the factory's provider.
        switch (tab)
        {
            case AddStationTab addStationTab:
                return viewModelFactory.Create(service =>
                {
                    var model = service.GetRequiredService<ITabModel>();
                    var stationModel = service.GetRequiredService<IUserStationModel>();

                    return new AddStationViewModel(model,
                                                   stationModel,
                                                   addStationTab);
                });

            case EditStationTab editStationTab:
                return viewModelFactory.Create(service =>
                {
                    var model = service.GetRequiredService<ITabModel>();
                    var stationModel = service.GetRequiredService<IUserStationModel>();
                    
                    return new EditStationViewModel(model,
                                                    stationModel,
                                                    editStationTab);
                });
        }

        // Any other TabType yields null, and callers then skip that tab.
        return tab.TabType switch
        {
            TabType.About => viewModelFactory.Create<AboutViewModel>(),
            TabType.Licenses => viewModelFactory.Create<LicensesViewModel>(),
            TabType.Log => viewModelFactory.Create<LogViewModel>(),
            TabType.Settings => viewModelFactory.Create<SettingsViewModel>(),
            TabType.Stations => viewModelFactory.Create<SearchViewModel>(),
            TabType.Welcome => viewModelFactory.Create<WelcomeViewModel>(),
            _ => null
        };
    }

    private static Tab FindMatchingTab(IEnumerable<Tab> tabs,
                                       ITabViewModel viewModel)
    {
        if (viewModel == null)
        {
            return null;
        }

        // Matching uses Tab's == operator, and the first match is returned.
        return tabs.FirstOrDefault(tab => viewModel.Tab == tab);
    }


    private static ITabViewModel FindMatchingViewModel(IEnumerable<ITabViewModel> items,
                                                       Tab tab)
    {
        if (tab == null)
        {
            return null;
        }

        // Matching uses Tab's == operator on each item's Tab, and the first match is returned.
        return items.FirstOrDefault(item => item.Tab == tab);
    }
}
