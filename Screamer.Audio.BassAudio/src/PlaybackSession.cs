/*
 * Holds the per-stream state of one playback: decoding, native and external effects stream
 * handles, the stream type and input URI. It also owns the helpers that act on them: the sync
 * trigger, download handler, stream processor and three lifecycle handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Screamer.Core.Models;

internal sealed partial class PlaybackSession : IDisposable
{
    private bool _disposed;
    /// <summary>
    /// A value of 0 means no stream; the connect loop treats a zero decoding handle as a failed
    /// attempt.
    /// </summary>
    private int _decodingStreamHandle;
    private int _nativeStreamHandle;
    private int _externalFxStreamHandle;
    private StreamType _streamType;
    private Uri? _inputUri;

    private readonly StreamSyncTrigger _syncTrigger;
    private readonly DownloadHandler _downloadHandler;
    private readonly AudioStreamProcessor _streamProcessor;
    private readonly IReadOnlyList<IPlaybackLifecycle> _playbackControlSubFeatures;

    /// <summary>
    /// The output device is stored before the helpers are built, since they receive this session.
    /// </summary>
    public PlaybackSession(IServiceProvider serviceProvider, StreamContext streamContext, int outputDevice)
    {
        _outputDevice = outputDevice;
        _syncTrigger = new StreamSyncTrigger(serviceProvider, streamContext, this);
        _downloadHandler = new DownloadHandler(serviceProvider, streamContext);
        _streamProcessor = new AudioStreamProcessor(serviceProvider, this);

        // The three lifecycle handlers are held in a fixed, immutable order.
        _playbackControlSubFeatures = ImmutableArray.Create<IPlaybackLifecycle>(
            new PlaybackEndHandler(serviceProvider, streamContext, this),
            new PlaybackStopper(serviceProvider, streamContext, this),
            new PlaybackSyncHandler(serviceProvider, streamContext, this)
        );
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // Only the download handler and sync trigger are disposed here, and only on the first
        // call.
        GetDownloadHandler().Dispose();
        GetSyncTrigger().Dispose();
        _disposed = true;
    }
}
