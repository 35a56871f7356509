/*
 * Bridges a native sync callback to a reactive stream of metadata-changed notices for one session.
 * The callback logs the event and pushes the stream context into a subject. Subscribers receive
 * only the read-only view of that subject. Dispose runs once: it first cancels the sync and then
 * disposes the subject.
 */
using ManagedBass;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Screamer.Core.Models;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

internal sealed partial class StreamSyncTrigger: IDisposable
{
  private readonly StreamContext _streamContext;
  private readonly PlaybackSession _managedStream;
  private readonly ILogger _logger;
  /// <summary>
  /// Holding the delegate in a field keeps it alive for as long as this object, which native
  /// callbacks need.
  /// </summary>
  private readonly SyncProcedure _metaSyncProcedure;

  private bool _isDisposed;
  private int _syncHandle;

  private readonly Subject<StreamContext> _metadataChanged = new();
  /// <summary>
  /// AsObservable hides the subject, so subscribers can only listen and cannot push notices
  /// themselves.
  /// </summary>
  private readonly IObservable<StreamContext> _emitMetadataChanged;

  public StreamSyncTrigger(
    IServiceProvider serviceProvider,
    StreamContext streamContext,
    PlaybackSession managedStream
  )
  {
    _streamContext = streamContext;
    _managedStream = managedStream;

    _logger = serviceProvider.GetRequiredService<ILogger<StreamSyncTrigger>>();

    _emitMetadataChanged = _metadataChanged.AsObservable();
    // The native callback's arguments are ignored; every sync event is forwarded as a
    // metadata-changed notice for this session.
    _metaSyncProcedure = (_, _, _, _) => {
      LogEventReceived(_logger, string.Empty);
      _metadataChanged.OnNext(streamContext);
    };
  }

  [LoggerMessage(0, LogLevel.Debug, "Received '{Context}' event")]
  private static partial void LogEventReceived(
    ILogger logger,
    string context
  );

  [LoggerMessage(1, LogLevel.Warning, "{Message}")]
  private static partial void LogStreamWarning(
    ILogger logger,
    string message
  );

  public void Dispose()
  {
    if (_isDisposed == true)
    {
      return;
    }

    Cancel();
    _metadataChanged.Dispose();

    _isDisposed = true;
  }
}
