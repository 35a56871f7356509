/*
 * Stops playback for one stream context and announces it. StopAsync logs the event and awaits the
 * context's playback-control stop, passing a token that can never be cancelled. Only after that
 * stop completes does it publish a StoppedPlayback event, tagged with a fixed source name, through
 * the dispatcher.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher;
using Screamer.Core.Services.Streaming.Events;

internal sealed partial class PlaybackStopper: IPlaybackLifecycle
{
  private readonly StreamContext _streamContext;
  private readonly PlaybackSession _managedStream;
  private readonly IDispatcher _dispatcher;
  private readonly ILogger _logger;

  private int _stoppedCount;

  public PlaybackStopper(
    IServiceProvider serviceProvider,
    StreamContext streamContext,
    PlaybackSession managedStream
  )
  {
    _streamContext = streamContext;
    _managedStream = managedStream;
    _dispatcher = serviceProvider.GetRequiredService<IDispatcher>();
    _logger = serviceProvider.GetRequiredService<ILogger<PlaybackStopper>>();
  }

  [LoggerMessage(0, LogLevel.Debug, "Received '{Context}' event")]
  private static partial void LogEventReceived(
    ILogger logger,
    string context
  );

  private async Task StopAsync()
  {
    LogEventReceived(_logger, nameof(StopAsync));

    await _streamContext.PlaybackControl.StopAsync(CancellationToken.None);

    // The event is published only after the stop finishes, so if the stop throws, no event is
    // sent.
    await _dispatcher.Publish(
      new StoppedPlayback(_streamContext, "BassAudioPlaybackControlSource")
    );
  }
}
