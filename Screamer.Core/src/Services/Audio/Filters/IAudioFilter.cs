/*
 * Audio filter contract: apply AudioSettings, and process a float sample buffer with explicit
 * length.
 */
using Screamer.Core.Configuration.Settings.User;

namespace Screamer.Core.Services.Audio.Filters;

public interface IAudioFilter
{
  void ApplySettings(AudioSettings settings);

  void Process(float[] data, int length);
}
