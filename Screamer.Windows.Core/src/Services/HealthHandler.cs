/*
 * Watches stream connection successes and failures and posts a health report for the station
 * through the station API. Both handlers do the same work through SafeTask.Run with this logger at
 * Information level. PostHealth skips stations without a remote id and reports that have no
 * endpoints.
 */
using Microsoft.Extensions.Logging;
using Screamer.Core.Services.Api;
using Screamer.Core.Services.Api.Models;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Streaming.Events;
using Screamer.Core.Services.Tasks;

namespace Screamer.Windows.Core.Services;

public class HealthHandler :
	IObserve<ConnectionSucceeded>,
	IObserve<ConnectionFailed>
{
	private readonly IStationApi _stationApi;
	private readonly ILogger _logger;

	public HealthHandler(IStationApi stationApi, ILogger<HealthHandler> logger)
	{
		_stationApi = stationApi;
		_logger = logger;
	}

	public Task Handle(ConnectionFailed message)
	{
		return SafeTask.Run(() => PostHealth(message.StreamContext), _logger, LogLevel.Information);
	}

	public Task Handle(ConnectionSucceeded message)
	{
		return SafeTask.Run(() => PostHealth(message.StreamContext), _logger, LogLevel.Information);
	}

	private Task PostHealth(Screamer.Core.Models.StreamContext context)
	{
		// The API call is keyed by RemoteId, so a station with no remote id has nothing to report
		// against.
		if (string.IsNullOrWhiteSpace(context.Station.RemoteId))
		{
			return Task.CompletedTask;
		}

		var health = new StationHealth(context);

		// A report with no endpoints would carry no data, so no request is made.
		if (health.Endpoints.Count == 0)
		{
			return Task.CompletedTask;
		}

		return _stationApi.PostStationHealthAsync(context.Station.RemoteId, health);
	}
}
