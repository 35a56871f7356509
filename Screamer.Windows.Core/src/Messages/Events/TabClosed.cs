/*
 * Event carrying the closed Tab, stored exactly as given, including null.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Windows.Core.ApplicationModels;

namespace Screamer.Windows.Core.Messages.Events;

public class TabClosed : IEvent
{
	private readonly Tab _tab;

	public TabClosed(Tab tab)
	{
		_tab = tab;
	}

	public Tab Tab => _tab;
}
