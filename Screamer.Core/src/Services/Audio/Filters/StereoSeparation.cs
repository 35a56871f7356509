/*
 * Blends the left and right channels of interleaved stereo samples toward mono by an adjustable
 * amount. A separation of 1 leaves the channels untouched, and 0 makes each output the average of
 * both. New settings only set a target. The working separation then moves toward that target by a
 * small fixed step per sample pair, so a change is gradual rather than abrupt.
 */
using System;
using System.Runtime.CompilerServices;
using Screamer.Core.Configuration.Settings.User;
using Screamer.Core.Services.Settings;

namespace Screamer.Core.Services.Audio.Filters
{
    public class StereoSeparation : IAudioFilter
    {
        /// <summary>
        /// This is the step per stereo pair, so a full swing from 0 to 1 takes 20,000 pairs.
        /// </summary>
        private const float SeparationCoefficient = 0.5f / 10_000;

        private float directGain;
        private float crossGain;
        private float separation;
        private float target;

        public StereoSeparation(float separation = 1.0f)
        {
            if (separation < 0)
            {
                separation = 0;
            }

            if (separation > 1.0f)
            {
                separation = 1.0f;
            }

            this.separation = separation;
            target = separation;
            // At separation 1 this gives directGain 1, crossGain 0 (unchanged); at 0 it gives 0.5
            // and 0.5 (mono mix).
            directGain = 0.5f + 0.5f * separation;
            crossGain = 0.5f - 0.5f * separation;
        }

        public void ApplySettings(AudioSettings settings)
        {
            UseSeparation(settings.StereoSeparation);
        }

        public void UseSeparation(float separation)
        {
            if (separation < 0)
            {
                separation = 0;
            }

            if (separation > 1.0f)
            {
                separation = 1.0f;
            }

            // Only the target changes here; Process ramps the gains toward it pair by pair.
            target = separation;
        }

        public void Process(float[] data, int length)
        {
            // An odd length skips the whole block, not just the last sample. A filter that is
            // fully separated and not moving has nothing to do.
            if (length % 2 != 0 || (MathEx.Equals(this.separation, 1.0f) && MathEx.Equals(target, 1.0f)))
            {
                return;
            }

            for (var index = 0; index < length - 1; index += 2)
            {
                ApproachTargetSeparation();

                // All four products are taken before either slot is overwritten, since both
                // outputs need the original left and right values.
                var ll = data[index] * directGain;
                var lr = data[index + 1] * crossGain;
                var rl = data[index] * crossGain;
                var rr = data[index + 1] * directGain;

                data[index] = ll + lr;
                data[index + 1] = rr + rl;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ApproachTargetSeparation()
        {
            if (separation < target)
            {
                separation += SeparationCoefficient;
                directGain = 0.5f + 0.5f * separation;
                crossGain = 0.5f - 0.5f * separation;
            }
            else
            if (separation > target)
            {
                separation -= SeparationCoefficient;
                directGain = 0.5f + 0.5f * separation;
                crossGain = 0.5f - 0.5f * separation;
            }
        }
    }
}
