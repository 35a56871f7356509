/*
 * Asynchronous station API: fetch all, latest, or stations updated since an optional time, and
 * post health for a station id.
 */
using Screamer.Core.Services.Api.Models;
using System;
using System.Threading.Tasks;

namespace Screamer.Core.Services.Api
{
  public delegate IStationApi GetStationApi();

  public interface IStationApi
  {
    Task<StationsResponse> GetAllStationsAsync();

    Task<StationsResponse> GetLatestStationsAsync();

    Task<StationsResponse> GetUpdatedStationsAsync(DateTime? since);

    Task<StationHealthResponse> PostStationHealthAsync(string stationId, StationHealth stationHealth);
  }
}
