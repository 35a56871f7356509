/*
 * Event carrying the opened Uri; passing a null Uri throws ArgumentNullException at construction.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Windows.Core.Messages.Events;

public class LinkOpened : IEvent
{
	private readonly Uri _url;

	public LinkOpened(Uri url)
	{
		_url = url ?? throw new ArgumentNullException(nameof(url));
	}

	public Uri Url => _url;
}
