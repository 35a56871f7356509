/*
 * Station provider that refreshes asynchronously, told whether the user requested the update.
 */
using System.Threading.Tasks;

namespace Screamer.Core.Services.Stations.Models;

public interface IUpdateableStationProvider : IStationProvider
{
  Task<StationUpdateResult> UpdateStationsAsync(bool requestedByUser);
}
