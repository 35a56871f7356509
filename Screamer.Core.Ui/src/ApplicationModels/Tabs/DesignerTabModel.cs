/*
 * Fixed tab model whose state never changes: Stations is active, Stations and Log are open, and no
 * updates are published. The close and show methods ignore their arguments and return already
 * completed tasks, so calls on it have no effect.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Screamer.Core.Ui.ApplicationModels.Tabs;

public class DesignerTabModel : ITabModel
{
    /// <summary>
    /// A separate instance, but record equality makes it equal to OpenTabs[0], so lookups by value
    /// find it.
    /// </summary>
    private readonly Tab _activeTab = new Tab(TabType.Stations);
    private readonly IReadOnlyList<Tab> _openTabs = new Tab[]
    {
        new Tab(TabType.Stations),
        new Tab(TabType.Log)
    };

    /// <summary>
    /// Observable.Empty completes at once with no events, so subscribers only receive completion.
    /// </summary>
    private readonly IObservable<IEvent> _whenUpdated = Observable.Empty<IEvent>();

    public Tab ActiveTab => _activeTab;

    public IReadOnlyList<Tab> OpenTabs => _openTabs;

    public IObservable<IEvent> WhenUpdated => _whenUpdated;

    public Task CloseActiveTab()
    {
        return Task.CompletedTask;
    }

    public Task CloseTab(Tab tab)
    {
        return Task.CompletedTask;
    }

    public Task ShowTab(Tab tab)
    {
        return Task.CompletedTask;
    }
}
