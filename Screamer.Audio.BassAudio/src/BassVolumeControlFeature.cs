/*
 * Applies volume for one playback session by passing each value given to the ApplyVolume override
 * to the session's native output stream handle, not to its decoding stream.
 */
using System;
using Screamer.Core.Models;
using Screamer.Core.Models.VolumeControl;

internal sealed partial class BassVolumeControlFeature: BaseVolumeControlFeature
{
  private readonly PlaybackSession _managedStream;

  public BassVolumeControlFeature(
    IServiceProvider serviceProvider,
    StreamContext streamContext,
    PlaybackSession managedStream,
    bool muted,
    double volume
  )
    : base(serviceProvider, streamContext, muted, volume)
  {
    _managedStream = managedStream;
  }

  protected override void ApplyVolume(double volume)
  {
    SetChannelVolume(_managedStream.GetNativeStreamHandle(), volume);
  }
}
