/*
 * Turns "screamer" links into dispatched commands. A link can arrive as the first startup argument
 * when the host starts, or through a HandleResourceUri command. Station links are matched to a
 * station by id prefix, and their fragment chooses whether to connect or to add a favorite. Tag
 * links start a search, and "stations#export" runs the export on the UI thread. Errors on the
 * startup path are logged, while errors on the command path propagate to the caller.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Screamer.Core.Messages.Commands;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Hosting.Events;
using Screamer.Core.Services.Stations.Models;
using Screamer.Core.Ui.ApplicationModels.Favorites.Commands;
using Screamer.Core.Ui.ApplicationModels.Notifications;
using Screamer.Core.Ui.ApplicationModels.Search.Commands;
using Screamer.Core.Ui.ApplicationModels.Streaming.Commands;
using Screamer.Core.Ui.Messages.Commands;
using Screamer.Ui.Desktop.ApplicationModels.Windowing;

namespace Screamer.Ui.Desktop.Services;

public partial class ResourceUriHandler
(
    IDispatcher dispatcher,
    IStationProvider stationProvider,
    IWindowModel windowModel,
    IUiMarshaler uiMarshaler,
    ILogger<ResourceUriHandler> logger
) : IObserve<HostStarted>, IExecute<HandleResourceUri>
{
    public async Task Handle(HostStarted message)
    {
        // Only the first startup argument is considered, and it must parse as an absolute URI;
        // anything else is ignored silently.
        if (message.StartupArgs.Count <= 0 || !Uri.TryCreate(message.StartupArgs[0], UriKind.Absolute, out var url))
        {
            return;
        }

        if (url.Scheme != "screamer")
        {
            return;
        }

        // A bad link must not break host startup, so failures here are logged instead of rethrown.
        try
        {
            await HandleUri(url);
        }
        catch (Exception e)
        {
            LogHandleUrlError(e, url);
        }
    }

    public Task Handle(HandleResourceUri message)
    {
        // Unlike the startup path, exceptions from HandleUri reach whoever executed the command.
        return HandleUri(message.Uri);
    }

    private Task HandleUri(Uri uri)
    {
        if (uri.Scheme != "screamer" || uri.Segments.Length < 1)
        {
            throw new ArgumentException("Invalid URI");
        }

        // The kind of link is its host: screamer://station/<id>, screamer://stations#export,
        // screamer://tag/<tag>.
        switch (uri.Host)
        {
            case "station":
            {
                if (uri.Segments.Length < 2)
                {
                    throw new ArgumentException("Invalid URI");
                }

                var stationId = $"preset:{uri.Segments[1].TrimEnd('/')}";

                // Ordinal prefix match returns the first station whose id starts with the prefix,
                // so a short id can select a longer one.
                var station = stationProvider.Stations
                    .FirstOrDefault(x => x.Id.StartsWith(stationId, StringComparison.Ordinal));

                if (station is null)
                {
                    dispatcher.Execute(new ShowSystemNotification("Error", $"Could not find station matching {uri}", NotificationType.Danger));
                    break;
                }

                // "#connect" becomes "connect"; an unrecognised or empty fragment finds the
                // station but does nothing.
                switch (uri.Fragment.Replace("#", string.Empty))
                {
                    case "connect":
                        dispatcher.Execute(new ConnectToStation(station));
                        dispatcher.Execute(
                            new ShowSystemNotification("Connecting", $"Connecting to {station.Title}"));
                        break;
                    case "star":
                        dispatcher.Execute(new AddFavorite(station.Id));
                        dispatcher.Execute(new ShowSystemNotification("Adding favorite",
                            $"Adding {station.Title} as favorite"));
                        break;
                }

                break;
            }

            case "stations" when uri.Fragment.Replace("#", string.Empty) == "export":
            {
                // The save dialog is shown on the UI thread; handlers run on the thread pool.
                uiMarshaler.Invoke(windowModel.ExportStations);
                break;
            }

            case "tag":
            {
                // The segment is percent-decoded, so "rock%20pop" becomes "rock pop" before the
                // query is formatted.
                var tag = Uri.UnescapeDataString(uri.Segments[1].TrimEnd('/'));
                dispatcher.Execute(new SearchQuery(Core.Models.Tag.FormatQuery(tag), true));
                break;
            }

            // Unknown hosts, and "stations" with any fragment other than export, complete without
            // action.
            default:
                break;
        }

        return Task.CompletedTask;
    }

    [LoggerMessage(0, LogLevel.Error, "An error occured while handling url {url}")]
    private partial void LogHandleUrlError(Exception exception, Uri url);
}
