/*
 * Connects a session to a resolved endpoint and starts playback. ConnectToEndpointAsync tries each
 * stream attempt in order until one yields a nonzero decoding handle. StartPlaybackAsync then
 * reads the stream's format and creates a float output stream on the session's device, fed by its
 * stream processor. It applies volume and effects, starts the download handler between metadata
 * reads, and activates the sync trigger last.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ManagedBass;
using Screamer.Core.Models;
using Screamer.Core.Services.Streaming.Exceptions;

internal sealed partial class EndpointStreamFeature
{
    protected override async Task<bool> ConnectToEndpointAsync(ResolvedEndpoint endpoint)
    {
        // An Aborting session throws before each attempt; a disposed feature breaks out, and the
        // result then reflects whatever handle the session holds.
        foreach (Func<Uri, int> attempt in GetStreamAttempts(endpoint))
        {
            if (_streamContext.Session.State == StreamSessionState.Aborting)
            {
                throw new ConnectionAbortedException().WithContext(_streamContext);
            }

            // Shares the lock with StopInternalAsync, so a handle is never stored while teardown
            // resets the session.
            lock (_streamCreationLock)
            {
                if (_disposed)
                {
                    break;
                }

                _session.Url = endpoint.Url;
                _session.SetDecodingStreamHandle(attempt(endpoint.Url));
            }

            // A zero handle means this attempt failed, so the next one is tried; if every attempt
            // fails the method returns false.
            if (_session.GetDecodingStreamHandle() == 0)
            {
                continue;
            }

            await WaitForDownloadStartAsync();
            await StartPlaybackAsync();

            break;
        }

        return _session.GetDecodingStreamHandle() != 0;
    }

    protected override Task StopStreamingAsync(CancellationToken ct)
    {
        return StopInternalAsync(false);
    }

    private async Task StartPlaybackAsync()
    {
        if (_streamContext.Session.State == StreamSessionState.Aborting)
        {
            // The decoding stream already exists here, so it is stopped before the abort exception
            // is thrown.
            Bass.ChannelStop(_session.GetDecodingStreamHandle());
            throw new ConnectionAbortedException().WithContext(_streamContext);
        }

        (StreamType streamType, _, _, int sampleRate, int channels)
            = StreamInfoReader.Read(_session.GetDecodingStreamHandle());

        if (channels == 0 || sampleRate == 0)
        {
            throw new ConnectionFailedException().WithContext(_streamContext);
        }

        _session.SetStreamType(streamType);

        Bass.CurrentDevice = _session.GetOutputDevice();
        // AutoFree lets the engine free this stream once it is stopped, so teardown explicitly
        // frees only the decoding stream.
        _session.SetNativeStreamHandle(Bass.CreateStream(sampleRate, channels, BassFlags.Float | BassFlags.AutoFree,
            (StreamProcedure)_session.GetStreamProcessor(), IntPtr.Zero));
        BassVolumeControlFeature.ApplyVolume(_session.GetNativeStreamHandle(), _streamContext.VolumeControl.Volume);

        if (!Bass.ChannelPlay(_session.GetNativeStreamHandle()))
        {
            throw new ConnectionFailedException().WithContext(_streamContext);
        }

        ChannelEffects.Apply(_session.GetEffects());

        MetadataSync metadataSync = _streamContext.Features.GetRequiredFeature<MetadataSync>();

        await metadataSync.ReadInitialAsync();
        // Started once the stream details are read, so the session's frame parser gets the
        // downloaded bytes from the start of the stream.
        _session.GetDownloadHandler().Start();
        await metadataSync.ReadTagsAsync();
        await metadataSync.PublishAsync();

        _session.GetSyncTrigger().Activate();
        _session.BeginPlayback();
    }
}
