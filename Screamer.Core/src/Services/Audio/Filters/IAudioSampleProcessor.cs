/*
 * Contract for processing a float sample buffer given with an explicit length.
 */
using Screamer.Core.Configuration.Settings.User;

namespace Screamer.Core.Services.Audio.Filters;

public interface IAudioSampleProcessor
{
  void ProcessAudio(float[] data, int length);
}
