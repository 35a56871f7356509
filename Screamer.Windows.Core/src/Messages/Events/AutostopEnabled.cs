/*
 * Event carrying the DateTime passed in, exposed unchanged as AtTime, with no check on its kind or
 * range.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Windows.Core.Messages.Events;

public class AutostopEnabled : IEvent
{
	private readonly DateTime _atTime;

	public AutostopEnabled(DateTime atTime)
	{
		_atTime = atTime;
	}

	public DateTime AtTime => _atTime;
}
