/*
 * Tears down an endpoint stream. StopInternalAsync either flags a connecting session as Aborting
 * or fades out, then under the stream-creation lock ends playback, stops both channels and resets
 * the session. It then marks the session Inactive. Dispose runs the same teardown without the fade
 * or the state change and does not await it.
 */
using System;
using System.Threading.Tasks;
using ManagedBass;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Screamer.Core.Models;
using Screamer.Core.Models.PlaybackControl;

internal sealed partial class EndpointStreamFeature : BasePlaybackControlFeature
{
    private readonly PlaybackSession _session;
    private readonly StreamContext _streamContext;
    private readonly ILogger _logger;
    private bool _disposed;

    /// <summary>
    /// Serializes storing a new decoding handle during connection with teardown, so the two never
    /// interleave.
    /// </summary>
    private readonly object _streamCreationLock = new();

    [LoggerMessage(0, LogLevel.Information, "{Tag}: {Source}")]
    private partial void LogEndpointConnection(string tag, Uri? source);

    public EndpointStreamFeature(IServiceProvider serviceProvider, StreamContext streamContext,
        PlaybackSession session)
        : base(serviceProvider, streamContext)
    {
        _streamContext = streamContext;
        _session = session;
        _logger = serviceProvider.GetRequiredService<ILogger<EndpointStreamFeature>>();
    }

    /// <summary>
    /// Tears down the current stream; skipFade also suppresses the move to Inactive, so a dispose-time
    /// stop leaves the session state as it was.
    /// </summary>
    private async Task StopInternalAsync(bool skipFade)
    {
        // Returns at once when the context reports the stream cannot be stopped.
        if (!_streamContext.IsStoppable())
        {
            return;
        }

        // While connecting there is no running stream to free, so marking the session Aborting
        // makes the pending connect loop throw instead.
        if (_streamContext.Session.State == StreamSessionState.Connecting)
        {
            await _streamContext.Session.SetState(StreamSessionState.Aborting);
        }
        else
        {
            if (!skipFade)
            {
                await _streamContext.VolumeControl.FadeOutAsync();
            }

            lock (_streamCreationLock)
            {
                // Playback is ended and the sync trigger cancelled before the channels stop, and
                // the session is reset only after the decoding stream is freed, all inside the
                // lock.
                _session.EndPlayback();
                _session.GetSyncTrigger().Cancel();
                ChannelEffects.Remove(_session.GetEffects());

                Bass.ChannelStop(_session.GetNativeStreamHandle());
                Bass.ChannelStop(_session.GetDecodingStreamHandle());
                Bass.StreamFree(_session.GetDecodingStreamHandle());

                _session.Reset();
            }

            if (!skipFade)
            {
                await _streamContext.Session.SetState(StreamSessionState.Inactive);
            }
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (_disposed)
        {
            return;
        }

        if (disposing)
        {
            // Started without awaiting; _disposed is set right after, and the connect loop checks
            // it under the lock to stop further attempts.
            _ = StopInternalAsync(true);
        }

        _disposed = true;

        base.Dispose(disposing);
    }
}
