/*
 * Event carrying the opened Tab and the Created flag supplied by the sender; both are stored
 * unchanged.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Windows.Core.ApplicationModels;

namespace Screamer.Windows.Core.Messages.Events;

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
