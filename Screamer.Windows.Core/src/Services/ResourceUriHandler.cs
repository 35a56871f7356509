/*
 * Turns screamer URLs into actions: connecting to a station, adding a favorite, exporting the
 * collection or running a search. URLs arrive as the first startup argument at host start or
 * through the HandleResourceUri command, and both paths meet in the private Handle(Uri). The first
 * path segment picks the action group, the fragment picks the station action, and results go out
 * as dispatcher commands or a call on the window model.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Dispatcher.HandlerTypes;
using Screamer.Core.Services.Hosting.Events;
using Screamer.Core.Services.Streaming.Commands;
using Screamer.Core.Services.Stations.Models;
using Screamer.Windows.Core.ApplicationModels;
using Screamer.Windows.Core.Messages.Commands;

namespace Screamer.Windows.Core.Services;

public partial class ResourceUriHandler :
    IObserve<HostStarted>,
    IExecute<HandleResourceUri>
{
    private readonly IDispatcher _dispatcher;
    private readonly IStationProvider _stationProvider;
    private readonly IWindowModel _windowModel;
    private readonly ILogger _logger;

    public ResourceUriHandler(
        IDispatcher dispatcher,
        IStationProvider stationProvider,
        IWindowModel windowModel,
        ILogger<ResourceUriHandler> logger)
    {
        _dispatcher = dispatcher;
        _stationProvider = stationProvider;
        _windowModel = windowModel;
        _logger = logger;
    }

    public async Task Handle(HostStarted message)
    {
        // Declared outside the try so the log entry can include whatever URI was parsed before the
        // failure.
        Uri? uri = null;

        try
        {
            // Startup arguments that are missing, not absolute URIs or of another scheme are
            // ignored without logging.
            if (message.StartupArgs.Count > 0 && 
                Uri.TryCreate(message.StartupArgs[0], UriKind.Absolute, out uri) && 
                uri.Scheme == "screamer")
            {
                await Handle(uri).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            // Exceptions, including the ArgumentException for malformed URLs, end here so a bad
            // startup URL cannot break host start; the HandleResourceUri path has no such catch.
            LogErrorHandlingUrl(ex, uri);
        }
    }

    public Task Handle(HandleResourceUri message) => Handle(message.Uri);

    private Task Handle(Uri uri)
    {
        if (uri.Scheme != "screamer" || uri.Segments.Length < 1)
        {
            throw new ArgumentException("Invalid screamer URL");
        }

        // Segment text keeps its trailing slash, so it is trimmed first; a first segment matching
        // no case leaves the method without any action.
        switch (uri.Segments[0].TrimEnd('/'))
        {
            case "station":
            {
                if (uri.Segments.Length < 2)
                {
                    throw new ArgumentException("Invalid screamer URL");
                }

                // Example: for a path of station/abc the segments are station/ and abc, giving the
                // slug /abc, which is compared exactly against each station's Slug.
                var stationSlug = "/" + uri.Segments[1].TrimEnd('/');

                var station = _stationProvider.Stations.FirstOrDefault(s => s.Slug == stationSlug);

                if (station is null)
                {
                    _dispatcher.Execute(new ShowSystemNotification("Station not found", $"Element with slug {uri?.ToString()}", NotificationType.Error));
                    break;
                }
                // Fragment #connect becomes connect; a fragment matching neither case does nothing
                // once the station is found.
                var action = uri.Fragment.Replace("#", string.Empty);

                switch (action)
                {
                    case "connect":
                        _dispatcher.Execute(new ConnectToStation(station));
                        _dispatcher.Execute(new ShowSystemNotification("Connecting to station", "Connecting to " + station.Title, NotificationType.Information));
                        break;
                    case "favorite":
                        _dispatcher.Execute(new Screamer.Core.Messages.Commands.AddFavorite(station.Id));
                        _dispatcher.Execute(new ShowSystemNotification("Add favorite", $"Added {station.Title} to favorites", NotificationType.Information));
                        break;
                }
                break;
            }

            case "export":
            {
                if (uri.Fragment.Replace("#", string.Empty) == "collection")
                {
                    _windowModel.ExportStations();
                }
                break;
            }

            case "search":
            {
                // The segment is unescaped, so %20 becomes a space, and then formatted by
                // Tag.FormatQuery before dispatch.
                var query = Uri.UnescapeDataString(uri.Segments[1].TrimEnd('/'));
                _dispatcher.Execute(new Screamer.Core.Messages.Commands.SearchQuery(Tag.FormatQuery(query), true));
                break;
            }
        }

        return Task.CompletedTask;
    }

    [LoggerMessage(EventId = 0, Level = LogLevel.Warning, Message = "An error occured while handling url {url}")]
    private partial void LogErrorHandlingUrl(Exception ex, Uri? url);
}
