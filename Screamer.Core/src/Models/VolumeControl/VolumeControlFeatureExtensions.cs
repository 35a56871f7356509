/*
 * Shifts a feature's volume by a delta, clamped to the range 0 to 1.
 */
using System;

namespace Screamer.Core.Models.VolumeControl;

public static class VolumeControlFeatureExtensions
{
    public static double ChangeVolume(this IVolumeControlFeature feature, double delta)
    {
        var volume = feature.Volume + delta;

        // For example, 0.8 + 0.5 clamps to 1.0, and 0.2 - 0.5 clamps to 0.0.
        volume = Math.Min(1.0, volume);
        volume = Math.Max(0.0, volume);

        feature.SetVolume(volume);

        return volume;
    }
}
