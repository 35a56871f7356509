/*
 * Outcomes of a station update; Failed is the default zero value.
 */
namespace Screamer.Core.Services.Stations.Models;

public enum StationUpdateResult
{
  Failed,
  Updated,
  AlreadyUpToDate
}
