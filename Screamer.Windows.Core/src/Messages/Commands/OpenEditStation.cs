/*
 * Command carrying the station to edit; the guard rejects null at construction, so Station is
 * never null.
 */
using Microsoft.Toolkit.Diagnostics;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Windows.Core.Messages.Commands;

public class OpenEditStation : ICommand
{
	private readonly Station _station;

	public OpenEditStation(Station station)
	{
		Guard.IsNotNull(station, nameof(station));

		_station = station;
	}

	public Station Station => _station;
}
