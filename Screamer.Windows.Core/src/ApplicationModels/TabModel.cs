/*
 * Tracks which tabs are open and which one is active, restores both from local app settings at
 * startup and saves them again after each show or close. The constructor starts an asynchronous
 * setup task, and every public tab operation awaits it first, so no change runs against the empty
 * starting list. Tab changes go through ShowTab and CloseTab. Each one updates the immutable tab
 * list, persists it, pushes an event to WhenUpdated subscribers and then publishes the same kind
 * of event through the dispatcher. Dispatcher messages such as a search update, a connection or a
 * station deletion are turned into these two calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Messages.Events;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Stations.Providers.UserStations.Events;
using Screamer.Core.Services.Streaming.Events;
using Screamer.Core.Services.Tasks;
using Screamer.Windows.Core.Configuration.Settings;
using Screamer.Windows.Core.Messages.Commands;
using Screamer.Windows.Core.Messages.Events;

namespace Screamer.Windows.Core.ApplicationModels;

public sealed partial class TabModel : ITabModel,
    IDisposable,
    IExecute<OpenAddUserStation>,
    IExecute<OpenEditStation>,
    IObserve<ConnectingToStation>,
    IObserve<SearchQueryUpdated>,
    IObserve<UserStationDeleted>
{
    /// <summary>
    /// Fallback tab set used when no tab names are saved or none of the saved names can be
    /// restored.
    /// </summary>
    private static readonly ImmutableList<Tab> DefaultTabs = ImmutableList.Create(
        new Tab(TabType.Welcome),
        new Tab(TabType.Stations),
        new Tab(TabType.Log),
        new Tab(TabType.Settings),
        new Tab(TabType.About)
    );

    /// <summary>
    /// Lists eight tab types, including the add station, edit station and licenses tabs that
    /// DefaultTabs leaves out.
    /// </summary>
    private static readonly ImmutableArray<TabType> MainTabs = ImmutableArray.Create(
        TabType.Welcome,
        TabType.AddStation,
        TabType.EditStation,
        TabType.Stations,
        TabType.Log,
        TabType.Settings,
        TabType.About,
        TabType.Licenses
    );

    /// <summary>
    /// Local event source, exposed only through whenUpdatedObservable so outside code can subscribe
    /// but cannot push events.
    /// </summary>
    private readonly Subject<IEvent> whenUpdated = new();
    private readonly IDispatcher dispatcher;
    private readonly ISettings<LocalAppSettings> localAppSettings;
    private readonly ISettings<UserSettings> userSettings;

    private ImmutableList<Tab> openTabs = ImmutableList<Tab>.Empty;
    /// <summary>
    /// Setup task started by the constructor; public methods await it so they always see the
    /// restored tabs.
    /// </summary>
    private readonly Task initializeAsync;
    private bool isDisposed;
    /// <summary>
    /// Holds null until setup assigns the active tab, which is why CloseActiveTab and CloseTab test
    /// for null.
    /// </summary>
    private Tab activeTab = null!;

    private readonly IObservable<IEvent> whenUpdatedObservable;

    public TabModel(
        IDispatcher dispatcher,
        ISettings<LocalAppSettings> localAppSettings,
        ISettings<UserSettings> userSettings,
        ILogger<TabModel> logger)
    {
        this.dispatcher = dispatcher;
        this.localAppSettings = localAppSettings;
        this.userSettings = userSettings;
        whenUpdatedObservable = whenUpdated.AsObservable();
        // Setup runs in the background instead of blocking construction, and the logger is handed
        // to SafeTask.Run along with it.
        initializeAsync = SafeTask.Run(StartAsync, logger);
    }

    public Tab ActiveTab
    {
        get => activeTab;
        private set => activeTab = value;
    }

    public IReadOnlyList<Tab> OpenTabs => openTabs;

    public IObservable<IEvent> WhenUpdated => whenUpdatedObservable;

    public void Dispose()
    {
        // Repeat calls return early, so the subject is disposed only once.
        if (isDisposed)
        {
            return;
        }

        whenUpdated.Dispose();
        isDisposed = true;
    }

    public async Task CloseActiveTab()
    {
        await initializeAsync;

        if (ActiveTab is not null)
        {
            await CloseTab(ActiveTab);
        }
    }

    public async Task CloseTab(Tab tab)
    {
        await initializeAsync;

        // Closing the last open tab is refused so a tab always stays open, and tabs not in the
        // list are ignored.
        if (!openTabs.Contains(tab) || openTabs.Count <= 1)
        {
            return;
        }

        // The index is read before removal so the tab that moves into that slot can take over.
        var index = openTabs.IndexOf(tab);
        openTabs = openTabs.Remove(tab);

        if (ActiveTab?.Equals(tab) ?? false)
        {
            // With tabs A, B, C and C active at index 2, the removal leaves two tabs, so
            // openTabs[^1] picks B; closing an active B at index 1 picks C, which has moved into
            // index 1.
            ActiveTab = openTabs.Count > index
                ? openTabs[index]
                : openTabs[^1];
        }

        UpdateSettings();

        // Local subscribers are notified before the dispatcher publishes, and each gets its own
        // event instance.
        whenUpdated.OnNext(new TabClosed(tab));
        await dispatcher.Publish(new TabClosed(tab));
    }

    public async Task ShowTab(Tab tab)
    {
        await initializeAsync;

        // Showing the tab that is already active does nothing: nothing is saved and no events are
        // sent.
        if (tab == ActiveTab)
        {
            return;
        }

        var isNew = false;

        if (!openTabs.Contains(tab))
        {
            isNew = true;
            // Insert decides where the new tab goes in the list.
            openTabs = Insert(openTabs, tab);
        }

        ActiveTab = tab;
        UpdateSettings();

        whenUpdated.OnNext(new TabOpened(tab, isNew));
        await dispatcher.Publish(new TabOpened(tab, isNew));

        // Add station tabs also announce that the add form has opened.
        if (tab is AddStationTab)
        {
            await dispatcher.Publish(new AddUserStationOpened());
        }
    }

    public Task Handle(OpenAddUserStation message) => ShowTab(new AddStationTab(message.Context));

    public Task Handle(OpenEditStation message) => ShowTab(new EditStationTab(message.Station));

    public Task Handle(ConnectingToStation message)
    {
        if (userSettings.Value.UserInterface.ShowLogOnConnect)
        {
            return ShowTab(new Tab(TabType.Log));
        }

        return Task.CompletedTask;
    }

    public Task Handle(SearchQueryUpdated message) => ShowTab(new Tab(TabType.Stations));

    /// <summary>
    /// A new instance is built here, so an open edit tab closes only if it equals that instance.
    /// </summary>
    public Task Handle(UserStationDeleted message) => CloseTab(new EditStationTab(message.Station));

    private Task StartAsync() => SetupAsync();

    private async Task SetupAsync()
    {
        // Load settings
        var local = await localAppSettings.ReadAsync();
        var openTabTypes = GetOpenTabs(local);
        // restoredTab is false when the saved name is not a TabType name.
        var restoredTab = Enum.TryParse<TabType>(local.ActiveTab, out var restoredTabType);
        var showStationsOnStartup = (await userSettings.ReadAsync()).UserInterface.ShowStationsOnStartup;

        // The Stations tab wins when ShowStationsOnStartup is set. Otherwise the saved active tab
        // is used if it is restorable, and failing that the first open tab. openTabTypes[0] exists
        // because GetOpenTabs falls back to DefaultTabs.
        var active = showStationsOnStartup
            ? new Tab(TabType.Stations)
            : restoredTab && IsRestorable(restoredTabType) ? new Tab(restoredTabType) : openTabTypes[0];

        // Adds the chosen tab when it is missing, for example Stations forced at startup when the
        // saved list lacks it.
        if (!openTabTypes.Contains(active))
        {
            openTabTypes = Insert(openTabTypes, active);
        }

        openTabs = openTabTypes;
        ActiveTab = active;

        // For example, a saved AddStation active tab is replaced by the first open tab, so the
        // settings are rewritten; a name that cannot be parsed triggers no save.
        if (restoredTab && restoredTabType != active.TabType)
        {
            UpdateSettings();
        }

        whenUpdated.OnNext(new TabsRestored());
    }

    private void UpdateSettings()
    {
        localAppSettings.Modify(s =>
        {
            // Names are stored with ToString so that Enum.TryParse in SetupAsync and GetOpenTabs
            // can read them back.
            s.ActiveTab = ActiveTab?.TabType.ToString() ?? string.Empty;
            s.OpenTabs = openTabs.Select(t => t.TabType.ToString()).ToList();
        });
    }

    /// <summary>
    /// Returns the index of the first tab whose type is in needles, or int.MaxValue rather than -1
    /// when none matches.
    /// </summary>
    internal static int IndexOfAny(IList<Tab> tabs, IReadOnlyList<TabType> needles)
    {
        for (var i = 0; i < tabs.Count; i++)
        {
            if (needles.Contains(tabs[i].TabType))
            {
                return i;
            }
        }

        return int.MaxValue;
    }

    private static ImmutableList<Tab> GetOpenTabs(LocalAppSettings settings)
    {
        if (settings.OpenTabs.Count == 0)
        {
            return DefaultTabs;
        }

        // Names that don't match a tab type are skipped. Add and edit
        // station tabs are filtered out because they need context that isn't saved.
        var tabs = settings.OpenTabs
            .Select(t => Enum.TryParse<TabType>(t, out var type) ? type : (TabType?)null)
            .Where(t => t.HasValue && IsRestorable(t.Value))
            .Select(t => new Tab(t!.Value))
            .ToImmutableList();

        // If every saved name was skipped, the defaults are used so the list is never empty.
        return tabs.Count > 0 ? tabs : DefaultTabs;
    }

    /// <summary>
    /// Tab types that can be rebuilt from their saved name alone.
    /// </summary>
    private static bool IsRestorable(TabType tabType) => tabType is
        TabType.About or
        TabType.Licenses or
        TabType.Log or
        TabType.Settings or
        TabType.Stations or
        TabType.Welcome;
}
