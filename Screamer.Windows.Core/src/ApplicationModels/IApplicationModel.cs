/*
 * Declares asynchronous application-level operations: checking for upgrades, updating the station
 * list, and shutting down.
 */
using System.Threading.Tasks;

namespace Screamer.Windows.Core.ApplicationModels;

public interface IApplicationModel
{
    public Task CheckForUpgrades();

    public Task UpdateStations(bool requestedByUser);

    public Task Shutdown();
}
