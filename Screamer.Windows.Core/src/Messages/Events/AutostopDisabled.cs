/*
 * An event with no data; being raised is the whole signal.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Windows.Core.Messages.Events;

public class AutostopDisabled : IEvent
{
	public AutostopDisabled()
	{
	}
}
