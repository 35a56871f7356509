/*
 * Event carrying the closed tab, set once at construction and read-only.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Ui.ApplicationModels.Tabs.Events;

public class TabClosed : IEvent
{
    private readonly Tab _tab;

    public TabClosed(Tab tab)
    {
        _tab = tab;
    }

    public Tab Tab => _tab;
}
