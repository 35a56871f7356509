/*
 * Handles the end of a playing stream. It stops playback through the context, then either
 * publishes StoppedPlayback when the session's source stack is empty or moves on to the next
 * source.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Streaming.Events;

internal sealed partial class PlaybackEndHandler : IPlaybackLifecycle
{
    private readonly StreamContext _streamContext;
    private readonly PlaybackSession _session;
    private readonly IDispatcher _dispatcher;
    private readonly ILogger _logger;
    private int _endCount;

    [LoggerMessage(0, LogLevel.Debug, "{Message}")]
    private partial void LogDiagnostic(string message);

    public PlaybackEndHandler(IServiceProvider serviceProvider, StreamContext streamContext,
        PlaybackSession session)
    {
        _streamContext = streamContext;
        _session = session;
        _dispatcher = serviceProvider.GetRequiredService<IDispatcher>();
        _logger = serviceProvider.GetRequiredService<ILogger<PlaybackEndHandler>>();
    }

    private async Task HandlePlaybackEndAsync()
    {
        LogDiagnostic("Preparing next track...");

        // Stopping comes first so the ended stream is torn down before the source stack is
        // checked; CancellationToken.None keeps both the stop and the move to the next source from
        // being cancelled.
        await _streamContext.PlaybackControl.StopAsync(CancellationToken.None);

        if (_streamContext.Session.SourceStack.IsEmpty())
        {
            await _dispatcher.Publish(
                new StoppedPlayback(_streamContext, "Stream is no longer on air."));

            return;
        }

        await _streamContext.PlaybackControl.NextAsync(CancellationToken.None);
    }
}
