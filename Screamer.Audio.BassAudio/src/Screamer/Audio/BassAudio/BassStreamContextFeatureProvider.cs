/*
 * Builds the audio features for each new stream context. AddFeatures creates one PlaybackSession
 * on the configured audio device. It registers that session together with a channel-level reader,
 * playback control, volume control and metadata sync, and all of them share the session. Mute and
 * volume are taken from the previously added context; Initialize seeds that context from the
 * factory's latest one, and each AddFeatures call then becomes the source for the next.
 */
using Microsoft.Extensions.DependencyInjection;
using Screamer.Core.Models;
using Screamer.Core.Models.VolumeControl;
using Screamer.Core.Models.ChannelLevels;
using Screamer.Core.Models.PlaybackControl;
using Screamer.Core.Models.VolumeControl;
using System;

namespace Screamer.Audio.BassAudio;

public sealed class BassStreamContextFeatureProvider: IStreamContextFeatureProvider
{
    /// <summary>
    /// The context whose mute and volume the next session inherits; it stays null until something
    /// sets it.
    /// </summary>
    private StreamContext? _latestStreamContext;

    public BassStreamContextFeatureProvider()
    {
    }

    public void Initialize(IStreamContextFactory streamContextFactory)
    {
        _latestStreamContext = streamContextFactory.Latest;
    }

    public void AddFeatures(
        IServiceProvider serviceProvider,
        StreamContext streamContext
    )
    {
        // Mute and volume carry over from the previous session; with no previous session playback
        // starts unmuted at the default volume.
        var muted = _latestStreamContext?.VolumeControl.Muted ?? false;
        var volume = _latestStreamContext?.VolumeControl.Volume ?? BaseVolumeControlFeature.DefaultVolume;

        var managedStream = new PlaybackSession(
            serviceProvider,
            streamContext,
            GetDeviceId(serviceProvider)
        );
        var features = streamContext.Features;
        features.SetFeature(managedStream);
        features.SetFeature<IChannelLevelsFeature>(
            new ChannelLevelsReader(managedStream)
        );
        features.SetFeature<IPlaybackControlFeature>(
            new EndpointStreamFeature(
                serviceProvider,
                streamContext,
                managedStream
            )
        );
        features.SetFeature<IVolumeControlFeature>(
            new BassVolumeControlFeature(
                serviceProvider,
                streamContext,
                managedStream,
                muted,
                volume
            )
        );
        features.SetFeature<MetadataSync>(
            new MetadataSync(serviceProvider, streamContext, managedStream)
        );

        // This is recorded after all features are set. The values are read only when the next
        // context is added, so volume changes made during this session carry over.
        _latestStreamContext = streamContext;
    }

    private static int GetDeviceId(IServiceProvider serviceProvider)
    {
        return serviceProvider.GetRequiredService<AudioDeviceSubsystem>().GetDeviceId();
    }
}
