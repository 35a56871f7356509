/*
 * Event carrying a station update's result and whether a user requested that update.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.Stations.Models;

namespace Screamer.Core.Services.Stations.Events;

public class StationUpdateCompleted(StationUpdateResult result, bool requestedByUser) : IEvent
{
	public StationUpdateResult Result => result;

	public bool RequestedByUser => requestedByUser;
}
