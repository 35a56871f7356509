using System;
using Screamer.Core.Models.ChannelLevels;
using Screamer.Core.Models.PlaybackControl;
using Screamer.Core.Models.VolumeControl;

namespace Screamer.Core.Models;

/// <summary>
///     Feature collection for <see cref="StreamContext" /> that registers stream-control features
///     (playback, volume control, and channel levels).
/// </summary>
public class StreamContextFeatureCollection
    : FeatureCollection
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="StreamContextFeatureCollection" /> class
    ///     with default stream-control features.
    /// </summary>
    /// <param name="serviceProvider">The DI service provider for resolving dependencies.</param>
    /// <param name="context">The stream context this collection is for.</param>
    public StreamContextFeatureCollection(IServiceProvider serviceProvider, StreamContext context)
    {
        // Every context starts with all three features. Channel levels and playback share one
        // instance, while volume gets its own instance bound to this provider and context.
        SetFeature<IChannelLevelsFeature>(NullChannelLevelsFeature.Instance);
        SetFeature<IPlaybackControlFeature>(NullPlaybackControlFeature.Instance);
        SetFeature<IVolumeControlFeature>(new NullVolumeControlFeature(serviceProvider, context));
    }
}
