/*
 * Reports a station's connection health to the station API whenever a stream connection succeeds
 * or fails. Both observed events feed the same report routine, wrapped in SafeTask.Run with the
 * class logger and the Information level. A report is posted only for stations that have a remote
 * id, and only when the health snapshot built from the stream context lists at least one endpoint.
 */
using Microsoft.Extensions.Logging;
using Screamer.Core.Models;
using Screamer.Core.Services.Api;
using Screamer.Core.Services.Api.Models;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Streaming.Events;
using Screamer.Core.Services.Tasks;
using System.Threading.Tasks;


namespace Screamer.Core.Ui.Services
{
    public class HealthHandler : IObserve<ConnectionSucceeded>, IObserve<ConnectionFailed>
    {
        private readonly IStationApi _stationApi;
        private readonly ILogger<HealthHandler> _logger;

        #region Constructors

        public HealthHandler(IStationApi stationApi, ILogger<HealthHandler> logger)
        {
            _stationApi = stationApi;
            _logger = logger;
        }

        #endregion

        #region Methods

        public Task Handle(ConnectionFailed message)
        {
            return SafeTask.Run(async () =>
            {
                await ReportConnectionStatusAsync(message.Context);
            }, _logger, LogLevel.Information);
        }

        public Task Handle(ConnectionSucceeded message)
        {
            return SafeTask.Run(async () =>
            {
                await ReportConnectionStatusAsync(message.Context);
            }, _logger, LogLevel.Information);
        }

        /// <summary>
        /// The skip cases return a completed task, so callers can await every path; otherwise the
        /// API call's task is returned directly.
        /// </summary>
        private Task ReportConnectionStatusAsync(StreamContext streamContext)
        {
            if (string.IsNullOrWhiteSpace(streamContext.Station.RemoteId))
            {
                return Task.CompletedTask;
            }

            var stationHealth = new StationHealth(streamContext);

            if (stationHealth.Endpoints.Count == 0)
            {
                return Task.CompletedTask;
            }

            return _stationApi.PostStationHealthAsync(streamContext.Station.RemoteId, stationHealth);
        }

        #endregion
    }
}
