using Screamer.Core.Models;
using Screamer.Core.Services.Stations.Providers.UserStations.Models;

namespace Screamer.Core.Services.Stations.Providers.UserStations;

public partial class UserStationProvider
{
    /// <summary>
    /// Brings a stored station to the current shape: its deprecated categories become tags.
    /// </summary>
    private static UserStation UpgradeStation(UserStation station) => station.WithMigration();

    private static Station ToStation(UserStation station) => new(station);
}
