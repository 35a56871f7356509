/*
 * Runs a station update across every registered provider, once in the background at host start and
 * again whenever an UpdateStations message arrives. Both paths share one routine that publishes a
 * start event, awaits each provider's update, and publishes one completion event with a combined
 * result. A provider that throws is logged and counted as failed, so the other providers still
 * finish. Any failure makes the whole run failed; otherwise it is up to date only if every
 * provider was.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Stations.Commands;
using Screamer.Core.Services.Stations.Events;
using Screamer.Core.Services.Stations.Models;
using Screamer.Core.Services.Tasks;

namespace Screamer.Core.Services.Stations.Providers;

[SuppressMessage("Usage", "LOGGEN025:Objects should be destructured")]
public partial class StationUpdateHandler(
    IDispatcher dispatcher,
    ILogger<StationUpdateHandler> logger,
    IEnumerable<IUpdateableStationProvider> stationProviders) :
    IHostedService, IExecute<UpdateStations>
{
    private readonly IDispatcher _dispatcher = dispatcher;

    private readonly ILogger<StationUpdateHandler> _logger = logger;

    /// <summary>
    /// The providers are copied into an array once, so each run works over the same fixed list.
    /// </summary>
    private readonly IReadOnlyList<IUpdateableStationProvider> _stationProviders =
        stationProviders.ToImmutableArray();

    public Task StartAsync(CancellationToken cancellationToken)
    {
        // The returned task is not awaited, so host startup does not wait for the first update;
        // that run counts as not user-requested.
        SafeTask.Run(() => Handle(false), _logger, LogLevel.Error, "Invoke station update");

        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }

    public Task Handle(UpdateStations message)
    {
        return Handle(message.RequestedByUser);
    }

    private async Task Handle(bool requestedByUser)
    {
        await _dispatcher.Publish(new StationUpdateStarted(requestedByUser));

        var results = new List<StationUpdateResult>();

        // ToList starts every provider before any is awaited, so they run concurrently; the loop
        // below only gathers their results in order.
        var tasks = _stationProviders.Select(updater => updater.UpdateStationsAsync(requestedByUser)).ToList();

        foreach (var task in tasks)
        {
            try
            {
                var result = await task;
                results.Add(result);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                results.Add(StationUpdateResult.Failed);
            }
        }

        if (results.Any(r => r == StationUpdateResult.Failed))
        {
            await _dispatcher.Publish(new StationUpdateCompleted(StationUpdateResult.Failed, requestedByUser));
            return;
        }

        // With no providers this is true, giving AlreadyUpToDate; results of AlreadyUpToDate and
        // Updated fall through to Updated.
        if (results.All(r => r == StationUpdateResult.AlreadyUpToDate))
        {
            await _dispatcher.Publish(new StationUpdateCompleted(StationUpdateResult.AlreadyUpToDate, requestedByUser));
            return;
        }

        await _dispatcher.Publish(new StationUpdateCompleted(StationUpdateResult.Updated, requestedByUser));
    }

    [LoggerMessage(0, LogLevel.Error, "Could not update stations")]
    partial void HandleException(Exception exception);
}
