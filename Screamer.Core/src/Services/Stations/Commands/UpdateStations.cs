/*
 * Command requesting a station refresh, noting whether a user asked.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Services.Stations.Commands;

public class UpdateStations(bool requestedByUser) : ICommand
{
	public bool RequestedByUser => requestedByUser;
}
