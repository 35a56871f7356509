/*
 * Keeps the ordered list of open tabs and the active tab, restores both from local app settings on
 * a background task started in the constructor, and writes them back after every change. Each
 * public operation first awaits that restore task, so a call made early waits for it instead of
 * acting on the still-empty list. Every change is reported twice, once on WhenUpdated and once by
 * publishing an equal event through the dispatcher. Dispatcher commands and events are turned into
 * ShowTab or CloseTab calls, and new tabs are placed by a fixed type order.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Stations.Providers.UserStations.Events;
using Screamer.Core.Services.Streaming.Events;
using Screamer.Core.Services.Tasks;
using Screamer.Core.Ui.Configuration.Settings;
using Screamer.Core.Ui.ApplicationModels.Search.Events;
using Screamer.Core.Ui.ApplicationModels.Tabs.Commands;
using Screamer.Core.Ui.ApplicationModels.Tabs.Events;
using Screamer.Core.Configuration.Settings;

namespace Screamer.Core.Ui.ApplicationModels.Tabs
{
    public sealed class TabModel : ITabModel,
        IExecute<OpenAddUserStation>, IExecute<OpenEditStation>,
        IObserve<ConnectingToStation>, IObserve<SearchQueryUpdated>,
        IObserve<UserStationDeleted>
    {
        /// <summary>
        /// Default tab set, used when settings hold no open tabs or none of the saved names can be
        /// restored.
        /// </summary>
        private static readonly ImmutableList<Tab> initialTabs =
            ImmutableList.Create(
                new Tab(TabType.Welcome),
                new Tab(TabType.Stations),
                new Tab(TabType.Log),
                new Tab(TabType.Settings),
                new Tab(TabType.About));

        /// <summary>
        /// Placement order for InsertIntoList: a new tab goes before the first open tab whose type
        /// comes later in this list.
        /// </summary>
        private static readonly ImmutableArray<TabType> tabTypeSortOrder =
            ImmutableArray.Create(
                TabType.Welcome,
                TabType.AddStation,
                TabType.EditStation,
                TabType.Stations,
                TabType.Log,
                TabType.Settings,
                TabType.About,
                TabType.Licenses);

        private readonly IDispatcher dispatcher;
        private readonly ISettings<LocalAppSettings> localAppSettings;
        private readonly ISettings<UserSettings> userSettings;
        private readonly Task restoreTask;
        private readonly Subject<IEvent> whenUpdated = new Subject<IEvent>();
        private bool disposed;
        /// <summary>
        /// Empty until RestoreInternal assigns it. Every change swaps in a new immutable list, so a
        /// list already handed out through OpenTabs does not change afterwards.
        /// </summary>
        private ImmutableList<Tab> tabs = ImmutableList<Tab>.Empty;
        private Tab activeTab;

        public TabModel(IDispatcher dispatcher, ISettings<LocalAppSettings> localAppSettings,
            ISettings<UserSettings> userSettings, ILogger<TabModel> logger)
        {
            this.dispatcher = dispatcher;
            this.localAppSettings = localAppSettings;
            this.userSettings = userSettings;

            this.WhenUpdated = this.whenUpdated.AsObservable();
            // Restore starts here, and every public method awaits restoreTask before touching tabs
            // or ActiveTab.
            this.restoreTask = SafeTask.Run(this.RestoreInternal, logger);
        }

        public Tab ActiveTab
        {
            get => this.activeTab;
            private set => this.activeTab = value;
        }
        public IReadOnlyList<Tab> OpenTabs => this.tabs;
        public IObservable<IEvent> WhenUpdated { get; }

        public void Dispose()
        {
            if (this.disposed)
                return;

            this.whenUpdated.Dispose();
            this.disposed = true;
        }

        public async Task CloseActiveTab()
        {
            await this.restoreTask;

            if (this.ActiveTab != null)
                await this.CloseTab(this.ActiveTab);
        }

        public async Task CloseTab(Tab tab)
        {
            await this.restoreTask;

            // The last remaining tab can't be closed, and a tab that isn't open is ignored.
            // Neither case saves or raises events.
            if (this.tabs.Contains(tab) && this.tabs.Count != 1)
            {
                var index = this.tabs.IndexOf(tab);
                this.tabs = this.tabs.Remove(tab);

                // When the active tab is closed, the tab that moved into its index takes over, or
                // the new last tab if it was at the end. Closing Stations in [Welcome, Stations,
                // Log] activates Log, and closing Log activates Stations.
                if (this.ActiveTab?.Equals(tab) == true)
                    this.ActiveTab = this.tabs.Count > index ? this.tabs[index] : this.tabs[this.tabs.Count - 1];

                this.SaveCurrentState();

                // Local subscribers get the event before dispatcher handlers do.
                this.whenUpdated.OnNext(new TabClosed(tab));
                await this.dispatcher.Publish(new TabClosed(tab));
            }
        }

        public async Task ShowTab(Tab tab)
        {
            await this.restoreTask;

            // Showing the tab that is already active does nothing: no save and no events.
            if (tab != this.ActiveTab)
            {
                // Tells subscribers whether the tab was newly added or was only switched to.
                bool wasOpened = false;
                if (!this.tabs.Contains(tab))
                {
                    wasOpened = true;
                    this.tabs = InsertIntoList(this.tabs, tab);
                }

                this.ActiveTab = tab;
                this.SaveCurrentState();

                this.whenUpdated.OnNext(new TabOpened(tab, wasOpened));
                await this.dispatcher.Publish(new TabOpened(tab, wasOpened));

                // Published after TabOpened, and only for the add-station tab.
                if (tab is AddStationTab)
                    await this.dispatcher.Publish(new AddUserStationOpened());
            }
        }

        public Task Handle(OpenAddUserStation message) => this.ShowTab(new AddStationTab(message.Context));
        public Task Handle(OpenEditStation message) => this.ShowTab(new EditStationTab(message.Station));
        public Task Handle(ConnectingToStation message) => this.userSettings.Value.UserInterface.ShowLogOnConnect
            ? this.ShowTab(new Tab(TabType.Log))
            : Task.CompletedTask;
        public Task Handle(SearchQueryUpdated message) => this.ShowTab(new Tab(TabType.Stations));
        /// <summary>
        /// CloseTab finds the tab with Contains, so this newly built tab only closes an open one
        /// that Tab's Equals treats as equal.
        /// </summary>
        public Task Handle(UserStationDeleted message) => this.CloseTab(new EditStationTab(message.Station));

        /// <summary>
        /// Only type names are stored, so a station-specific tab is saved like any other tab and is
        /// later dropped by IsRestorable. An absent active tab is stored as an empty string.
        /// </summary>
        private void SaveCurrentState()
        {
            this.localAppSettings.Modify(appSettings =>
            {
                appSettings.ActiveTab = this.ActiveTab?.TabType.ToString() ?? string.Empty;
                // Tabs are stored by their type name and read back with Enum.TryParse.
                appSettings.OpenTabs = this.tabs.Select(t => t.TabType.ToString()).ToList();
            });
        }

        /// <summary>
        /// The active tab becomes Stations when ShowStationsOnStartup is on. Otherwise it is the
        /// saved active type if that parses and is restorable, and failing that the first restored
        /// tab. It is then inserted if it isn't already open.
        /// </summary>
        private async Task RestoreInternal()
        {
            var appSettings = await this.localAppSettings.ReadAsync();
            var userSettings = await this.userSettings.ReadAsync();
            var tabs = GetSavedTabs(appSettings);

            var activeTabFound = Enum.TryParse<TabType>(appSettings.ActiveTab, out var activeTabType);
            var activeTab = userSettings.UserInterface.ShowStationsOnStartup
                ? new Tab(TabType.Stations)
                : activeTabFound && IsRestorable(activeTabType) ? new Tab(activeTabType) : tabs[0];

            if (!tabs.Contains(activeTab))
                tabs = InsertIntoList(tabs, activeTab);

            this.tabs = tabs;
            this.ActiveTab = activeTab;

            // The settings are rewritten only when a saved active type was parsed but replaced.
            // For example, a saved "EditStation" becomes tabs[0], and the stale value is
            // overwritten.
            if (activeTabFound && activeTabType != activeTab.TabType)
                this.SaveCurrentState();

            // Raised only on WhenUpdated, not through the dispatcher.
            this.whenUpdated.OnNext(new TabsRestored());
        }

        /// <summary>
        /// Saved order is kept as stored, not re-sorted. Tab types that IsRestorable rejects are
        /// also skipped, so ["Log", "AddStation"] restores only [Log].
        /// </summary>
        private static ImmutableList<Tab> GetSavedTabs(LocalAppSettings localAppSettings)
        {
            if (localAppSettings.OpenTabs.Count == 0)
                return initialTabs;

            // Names that don't match a tab type are skipped.
            var savedTabs = localAppSettings.OpenTabs
                .Select(t => Enum.TryParse<TabType>(t, out var type) ? type : (TabType?)null)
                .Where(t => t.HasValue && IsRestorable(t.Value))
                .Select(t => new Tab(t!.Value))
                .ToImmutableList();

            return savedTabs.Count > 0 ? savedTabs : initialTabs;
        }

        /// <summary>
        /// AddStation, EditStation and any type not listed are rejected. Those tabs are built with
        /// a context or station that the saved type name doesn't carry.
        /// </summary>
        private static bool IsRestorable(TabType type)
        {
            return type switch
            {
                TabType.About => true,
                TabType.Licenses => true,
                TabType.Log => true,
                TabType.Settings => true,
                TabType.Stations => true,
                TabType.Welcome => true,

                _ => false,
            };
        }

        /// <summary>
        /// Returns the same list if the tab is already present. Inserting EditStation into
        /// [Welcome, Stations, Log] finds Stations, the first later type, at index 1 and gives
        /// [Welcome, EditStation, Stations, Log]. If no later type is open the tab is appended, and
        /// a type missing from the sort order goes to the front.
        /// </summary>
        private static ImmutableList<Tab> InsertIntoList(ImmutableList<Tab> tabs, Tab tab)
        {
            if (tabs.Contains(tab))
                return tabs;

            var type = tab.TabType;

            if (tabTypeSortOrder.Contains(type))
            {
                var laterTypes = tabTypeSortOrder.Skip(tabTypeSortOrder.IndexOf(type) + 1).ToList();
                var index = IndexOfFirstMatch(tabs, laterTypes);
                return index != int.MaxValue ? tabs.Insert(index, tab) : tabs.Add(tab);
            }
            else
            {
                return tabs.Insert(0, tab);
            }
        }

        /// <summary>
        /// int.MaxValue, not -1, is the no-match result that InsertIntoList checks for.
        /// </summary>
        internal static int IndexOfFirstMatch(IList<Tab> tabs, IReadOnlyList<TabType> laterTypes)
        {
            for (var i = 0; i < tabs.Count; i++)
            {
                if (laterTypes.Contains(tabs[i].TabType))
                    return i;
            }

            return int.MaxValue;
        }
    }
}
