/*
 * Event carrying the opened tab and a Created flag, both supplied by the publisher and fixed at
 * construction.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Ui.ApplicationModels.Tabs.Events;

public class TabOpened : IEvent
{
    private readonly bool _created;
    private readonly Tab _tab;

    public TabOpened(Tab tab, bool created)
    {
        _tab = tab;
        _created = created;
    }

    public bool Created => _created;

    public Tab Tab => _tab;
}
