/*
 * Event announcing a changed station list; it carries the provider to read from, not the stations.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.Stations.Models;

namespace Screamer.Core.Services.Stations.Events;

public class StationsUpdated(IStationProvider stationProvider) : IEvent
{
	public IStationProvider StationProvider => stationProvider;
}
