using ManagedBass;

internal sealed partial class BassVolumeControlFeature
{
  /// <summary>
  /// Sets the volume of a stream that has no feature yet, such as a new output stream.
  /// </summary>
  internal static void ApplyVolume(int handle, double volume) => SetChannelVolume(handle, volume);

  private static void SetChannelVolume(int handle, double volume) =>
    Bass.ChannelSetAttribute(handle, ChannelAttribute.Volume, volume);
}
