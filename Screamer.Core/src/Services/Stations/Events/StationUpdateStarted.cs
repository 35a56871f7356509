/*
 * Event marking the start of a station update, noting whether a user asked.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Services.Stations.Events;

public class StationUpdateStarted(bool requestedByUser) : IEvent
{
	public bool RequestedByUser => requestedByUser;
}
