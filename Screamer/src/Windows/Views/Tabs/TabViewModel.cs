/*
 * Keeps the bindable Items list in step with tabModel.OpenTabs, holding one view model per Tab.
 * Existing view models are reused by matching their Tab, new ones come from viewModelFactory, and
 * dropped ones are hidden and destroyed. The constructor fills Items, selects the active tab and
 * subscribes to tabModel.WhenUpdated, whose notifications run ReconcileTabs after
 * ObserveOnSynchronizationContext. User actions go the other way: ActivateSelectedTab calls
 * ShowTab, a middle-click calls CloseTab, and within this class later edits to Items happen in
 * ReconcileTabs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Toolkit.Diagnostics;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using Screamer.Core.ApplicationModels;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Windows.Configuration;
using Screamer.Windows.Core.ApplicationModels;
using Screamer.Windows.Views.Tabs.About;
using Screamer.Windows.Views.Tabs.AddStation;
using Screamer.Windows.Views.Tabs.EditStation;
using Screamer.Windows.Views.Tabs.Licenses;
using Screamer.Windows.Views.Tabs.Log;
using Screamer.Windows.Views.Tabs.Search;
using Screamer.Windows.Views.Tabs.Settings;
using Screamer.Windows.Views.Tabs.Welcome;

namespace Screamer.Windows.Views.Tabs
{
    public sealed class TabViewModel : ObservableObject, IDisposable
    {
        private readonly IDisposable disposables;
        private readonly IViewModelFactory viewModelFactory;
        private readonly ITabModel tabModel;
        private bool disposed;
        private ITabViewModel selectedItem;

        public BindingList<ITabViewModel> Items { get; } = new BindingList<ITabViewModel>();

        public ITabViewModel SelectedItem
        {
            get => selectedItem;
            set => SetProperty(ref selectedItem, value);
        }

        /// <summary>
        /// Only ReconcileTabs raises a change for this property; Hidden keeps the tab area's layout
        /// space while the list is empty.
        /// </summary>
        public Visibility ShowTabs => Items.Count > 0 ? Visibility.Visible : Visibility.Hidden;

        /// <summary>
        /// Designer constructor that holds one view model of each built-in kind and makes no
        /// subscription, so disposables stays null.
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
                new LicensesViewModel()
            });
        }

        public TabViewModel(IViewModelFactory viewModelFactory, ITabModel tabModel)
        {
            this.Items = new BindingList<ITabViewModel>();
            this.tabModel = tabModel;
            this.viewModelFactory = viewModelFactory;

            // Because the existing list is empty, every open tab gets a freshly created view
            // model.
            if (tabModel.OpenTabs.Count > 0)
            {
                this.Items.AddRange(GetOrCreateTabs(viewModelFactory, Array.Empty<ITabViewModel>(), tabModel.OpenTabs));
            }

            // Selects the view model whose Tab matches ActiveTab; if there is no match, the
            // selection is left unchanged.
            TrySelect(tabModel.ActiveTab);

            this.disposables = new CompositeDisposable
            {
                tabModel.WhenUpdated
                        .ObserveOnSynchronizationContext()
                        .Subscribe(_ =>
                        {
                            ReconcileTabs();
                        })
            };
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            disposables?.Dispose();
            disposed = true;
        }

        /// <summary>
        /// Only the middle button closes a tab, and nothing happens if the view model's Tab is not
        /// among OpenTabs. Items is not edited here; removal happens in ReconcileTabs.
        /// </summary>
        public void TabMouseUp(ITabViewModel screen, MouseButtonEventArgs eventArgs)
        {
            Guard.IsNotNull(eventArgs, nameof(eventArgs));

            if (eventArgs.ChangedButton == MouseButton.Middle)
            {
                Tab tab = FindMatchingTab(tabModel.OpenTabs, screen);

                if (tab != null)
                {
                    tabModel.CloseTab(tab);
                }
            }
        }

        public void ActivateSelectedTab(ITabViewModel item)
        {
            if (item == null)
            {
                return;
            }

            // Each view model that takes visibility events is told whether it is the selected one,
            // by reference comparison against item.
            foreach (ITabViewModelWithEvents viewModelWithEvents in this.Items.OfType<ITabViewModelWithEvents>())
            {
                viewModelWithEvents.VisibilityChanged(viewModelWithEvents == item);
            }

            // ShowTab is called only when the selection differs from the model's active tab, so a
            // selection that merely mirrors ActiveTab does not call ShowTab again.
            if (item.Tab != tabModel.ActiveTab)
            {
                tabModel.ShowTab(item.Tab);
            }
        }

        /// <summary>
        /// The view model is taken out of Items first, then told it is hidden, and only then handed
        /// to the factory to destroy.
        /// </summary>
        private void RemoveTab(ITabViewModel item)
        {
            Items.Remove(item);

            // Notify the screen that it's not attached to the current UI and then destroy it
            if (item is ITabViewModelWithEvents screenWithEvents)
            {
                screenWithEvents.VisibilityChanged(false);
            }

            viewModelFactory.Destroy(item);
        }

        /// <summary>
        /// Builds the wanted order from OpenTabs, removes view models that are no longer wanted,
        /// then appends or moves items when the counts differ. Example: Items [A,B,C] and OpenTabs
        /// giving [A,C,D], with D new. B is removed, leaving [A,C]. The counts 2 and 3 differ, so
        /// i=0 and i=1 match and i=2 appends D, giving [A,C,D].
        /// </summary>
        private void ReconcileTabs()
        {
            var viewModels = new List<ITabViewModel>();

            // Get a list of Screen ViewModels
            foreach (Tab tab in tabModel.OpenTabs)
            {
                // Searching Items reuses the current view model for a tab; a tab whose type has no
                // view model yields null and is skipped.
                ITabViewModel screen = GetOrCreateTab(viewModelFactory, Items, tab);

                if (screen != null)
                {
                    viewModels.Add(screen);
                }
            }

            // Remove the items
            foreach (ITabViewModel viewModel in Items.ToList())
            {
                // The loop walks a ToList copy because RemoveTab edits Items during the iteration.
                if (viewModels.Contains(viewModel) == false)
                {
                    RemoveTab(viewModel);
                }
            }

            // Check if a sync is even need first
            if (Items.Count != viewModels.Count)
            {
                for (int i = 0; i < viewModels.Count; i++)
                {
                    ITabViewModel viewModel = viewModels[i];

                    // Tabs are less than existing, fix this by appending the item
                    if (Items.Count <= i)
                    {
                        Items.Add(viewModel);
                        continue;
                    }

                    // Everything is in sync except this item
                    if (Items[i] != viewModel)
                    {
                        // An item in the wrong place is moved: it is removed from its old position
                        // if present, then inserted at i. Example: Items [A,C] against [C,A,D]. At
                        // i=0, C is removed and reinserted at 0, giving [C,A], and at i=2 D is
                        // appended.
                        if (Items.Contains(viewModel))
                        {
                            Items.Remove(viewModel);
                        }

                        Items.Insert(i, viewModel);
                    }
                }
            }

            // Reselects once the list has settled, because the active tab may have changed or been
            // removed, then refreshes ShowTabs for a list that may have emptied or filled.
            TrySelect(tabModel.ActiveTab);
            OnPropertyChanged(nameof(this.ShowTabs));
        }

        /// <summary>
        /// Returns true only when a matching view model exists and was not already selected; a null
        /// tab or no match leaves SelectedItem unchanged.
        /// </summary>
        private bool TrySelect(Tab? tab)
        {
            ITabViewModel matchingItem = FindMatchingViewModel(Items, tab);

            if ((matchingItem != null) && (SelectedItem != matchingItem))
            {
                SelectedItem = matchingItem;
                return true;
            }

            return false;
        }
        
        private static IReadOnlyList<ITabViewModel> GetOrCreateTabs(IViewModelFactory viewModelFactory, IEnumerable<ITabViewModel> existingTabs, IReadOnlyList<Tab> tabs)
        {
            var items = new List<ITabViewModel>();

            foreach (Tab tab in tabs)
            {
                ITabViewModel tabViewModel = GetOrCreateTab(viewModelFactory, existingTabs, tab);

                if (tabViewModel != null)
                {
                    items.Add(tabViewModel);
                }
            }

            return items;
        }

        /// <summary>
        /// A view model that already holds an equal Tab is returned first. AddStationTab and
        /// EditStationTab are tested before the TabType switch because their instances go into the
        /// view model's constructor, along with ITabModel and IUserStationModel resolved from the
        /// factory's service provider. Any other TabType yields null.
        /// </summary>
        private static ITabViewModel GetOrCreateTab(IViewModelFactory viewModelFactory, IEnumerable<ITabViewModel> existingTabs, Tab tab)
        {
            ITabViewModel matchingViewModel = FindMatchingViewModel(existingTabs, tab);

            if (matchingViewModel != null)
            {
                return matchingViewModel;
            }

            if (tab is AddStationTab addStationTab)
            {
                return viewModelFactory.Create(serviceProvider => new AddStationViewModel(serviceProvider.GetRequiredService<ITabModel>(), serviceProvider.GetRequiredService<IUserStationModel>(), addStationTab));
            }

            if (tab is EditStationTab editStationTab)
            {
                return viewModelFactory.Create(serviceProvider => new EditStationViewModel(serviceProvider.GetRequiredService<ITabModel>(), serviceProvider.GetRequiredService<IUserStationModel>(), editStationTab));
            }

            return tab.TabType switch
            {
                TabType.About => viewModelFactory.Create<AboutViewModel>(),
                TabType.Licenses => viewModelFactory.Create<LicensesViewModel>(),
                TabType.Log => viewModelFactory.Create<LogViewModel>(),
                TabType.Settings => viewModelFactory.Create<SettingsViewModel>(),
                TabType.Search => viewModelFactory.Create<SearchViewModel>(),
                TabType.Welcome => viewModelFactory.Create<WelcomeViewModel>(),
                _ => null,
            };
        }

        /// <summary>
        /// A null view model gives null; otherwise tabs are compared with ==, so the result depends
        /// on whatever equality Tab defines.
        /// </summary>
        private static Tab? FindMatchingTab(IEnumerable<Tab> tabs, ITabViewModel viewModel)
        {
            return viewModel == null ? null : tabs.FirstOrDefault(tab => viewModel.Tab == tab);
        }

        /// <summary>
        /// Mirror of FindMatchingTab: a null tab gives null, otherwise the result is the first item
        /// whose Tab == tab.
        /// </summary>
        private static ITabViewModel FindMatchingViewModel(IEnumerable<ITabViewModel> items, Tab? tab)
        {
            return tab == null ? null : items.FirstOrDefault(item => item.Tab == tab);
        }
    }
}
