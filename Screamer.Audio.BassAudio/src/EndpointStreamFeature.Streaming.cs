using System;
using System.Threading;
using System.Threading.Tasks;
using ManagedBass;
using Screamer.Core.Models;
using Screamer.Core.Services.Streaming.Exceptions;

internal sealed partial class EndpointStreamFeature
{
    /// <summary>
    /// Tries each stream-creation strategy in order until one returns a nonzero handle; returns
    /// false when every attempt fails.
    /// </summary>
    protected override async Task<bool> ConnectToEndpointAsync(ResolvedEndpoint endpoint)
    {
        foreach (Func<Uri, int> attempt in GetStreamAttempts(endpoint))
        {
            // Checked before each attempt so an abort issued during a slow previous attempt stops
            // further tries.
            if (_streamContext.Session.State == StreamSessionState.Aborting)
            {
                throw new ConnectionAbortedException().WithContext(_streamContext);
            }

            lock (_streamCreationLock)
            {
                // Once disposed, no new handle is created, so nothing is left to free.
                if (_disposed)
                {
                    break;
                }

                _fwd.Url = endpoint.Url;
                _fwd.SetDecodingStreamHandle(attempt(endpoint.Url));
            }

            // A zero handle means the attempt failed; the next strategy is tried.
            if (_fwd.GetDecodingStreamHandle() == 0)
            {
                continue;
            }

            await WaitForDownloadStartAsync();
            await StartPlaybackAsync();

            break;
        }

        return _fwd.GetDecodingStreamHandle() != 0;
    }

    protected override Task StopStreamingAsync(CancellationToken ct)
    {
        return StopInternalAsync(false);
    }

    private async Task StartPlaybackAsync()
    {
        if (_streamContext.Session.State == StreamSessionState.Aborting)
        {
            // The decoding stream is stopped before throwing so it stops downloading.
            Bass.ChannelStop(_fwd.GetDecodingStreamHandle());
            throw new ConnectionAbortedException().WithContext(_streamContext);
        }

        (StreamType streamType, _, _, int platformFreq, int formatChannels)
            = StreamInfoReader.Read(_fwd.GetDecodingStreamHandle());

        // Zero channels or zero frequency means no readable format, so no output stream can be
        // built.
        if (formatChannels == 0 || platformFreq == 0)
        {
            throw new ConnectionFailedException().WithContext(_streamContext);
        }

        _fwd.SetStreamType(streamType);

        // The output stream is created on the session's device, so the current device must be
        // switched first.
        Bass.CurrentDevice = _fwd.GetOutputDevice();
        // The output stream pulls float samples through the processor; AutoFree releases it after
        // it stops.
        _fwd.SetNativeStreamHandle(Bass.CreateStream(platformFreq, formatChannels, BassFlags.Float | BassFlags.AutoFree,
            (StreamProcedure)_fwd.GetStreamProcessor(), IntPtr.Zero));
        // Volume is applied before play so the first samples are not heard at the wrong level.
        BassVolumeControlFeature.ApplyVolume(_fwd.GetNativeStreamHandle(), _streamContext.VolumeControl.Volume);

        if (!Bass.ChannelPlay(_fwd.GetNativeStreamHandle()))
        {
            throw new ConnectionFailedException().WithContext(_streamContext);
        }

        ChannelEffects.Apply(_fwd.GetEffects());

        MetadataSync metadataSync = _streamContext.Features.GetRequiredFeature<MetadataSync>();

        await metadataSync.ReadInitialAsync();
        // Started once the stream details are read, so the session's frame parser gets the
        // downloaded bytes from the start of the stream.
        _fwd.GetDownloadHandler().Start();
        await metadataSync.ReadTagsAsync();
        await metadataSync.PublishAsync();

        // Activated last, after metadata is published, so end-of-stream handling cannot fire on a
        // half-started session.
        _fwd.GetSyncTrigger().Activate();
        _fwd.BeginPlayback();
    }
}
