/*
 * Converts a preset station into the program's Station model by handing it to Station's
 * constructor.
 */
using Screamer.Core.Models;
using Screamer.Core.Services.Stations.Providers.Presets.Models;

namespace Screamer.Core.Services.Stations.Providers.Presets.Extensions;

public static class PresetsStationExtensions
{
	public static Station ToStation(this PresetsStation station) => new(station);
}
