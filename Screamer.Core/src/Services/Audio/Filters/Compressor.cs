using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Screamer.Core.Configuration.Settings.User;
using Screamer.Core.Services.Settings;

namespace Screamer.Core.Services.Audio.Filters
{
    /// <summary>
    /// Soft-clipping compressor: scales samples, clamps them to ±SampleLimit and shapes them with
    /// sine so the output stays within ±1.
    /// </summary>
    public class Compressor : IAudioFilter
    {
        /// <summary>
        /// Clamped input is at most this value, and sin of it is about 0.95, so output stays just
        /// under full scale.
        /// </summary>
        private const float SampleLimit = 1.2566371f;

        private readonly Stopwatch _stopwatch = new Stopwatch();
        private long _lastAmplifierResetMoment;
        private int _streakLengthToRelease;
        private bool _isEnabled;
        private float _amplifier = 1.0f;

        public Compressor(bool enabled = false)
        {
            _isEnabled = enabled;
            _stopwatch.Start();
        }

        public void ApplySettings(AudioSettings settings)
        {
            Enable(settings.CompressorEnabled);
        }

        public void Enable(bool enable)
        {
            if (_isEnabled == enable)
            {
                return;
            }

            _isEnabled = enable;
            // Gain is reset on every toggle so a reduced gain from an earlier session does not
            // carry over.
            _amplifier = 1.0f;
        }

        public void Process(float[] data, int length)
        {
            if (!_isEnabled)
            {
                return;
            }

            // Gain only recovers once 50 ms have passed since the last reduction; the rate is
            // fixed for the whole block. Recovery stops at 1.0, so gain never rises above unity.
            var restoringAmplifier = _stopwatch.ElapsedMilliseconds - _lastAmplifierResetMoment > 50 ? 0.00002f : 0.0f;

            for (var i = 0; i < length; i++)
            {
                _amplifier = Math.Min(_amplifier + restoringAmplifier, 1.0f);
                data[i] = ProcessSingleSample(data[i]);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private float ProcessSingleSample(float sample)
        {
            // At gain 1.0 an input of 1.0 maps to SampleLimit exactly, the clipping edge.
            var amplified = sample * SampleLimit * _amplifier;

            if (amplified > SampleLimit)
            {
                _streakLengthToRelease++;
                amplified = SampleLimit;
                // After more than 10 clipped samples the gain is set so that this sample lands
                // exactly on the limit, e.g. sample 2.0 gives amplifier 0.5. The count is not reset
                // by unclipped samples.
                if (_streakLengthToRelease > 10)
                {
                    _streakLengthToRelease = 0;
                    // sample cannot be zero here: a clipped sample is nonzero, which keeps this
                    // division finite.
                    _amplifier = 1.0f / sample;
                    _lastAmplifierResetMoment = _stopwatch.ElapsedMilliseconds;
                }
            }
            else
            if (amplified < -SampleLimit)
            {
                _streakLengthToRelease++;
                amplified = -SampleLimit;
                if (_streakLengthToRelease > 10)
                {
                    _streakLengthToRelease = 0;
                    _amplifier = 1.0f / -sample;
                    _lastAmplifierResetMoment = _stopwatch.ElapsedMilliseconds;
                }
            }

            return (float)Math.Sin(amplified);
        }
    }
}
