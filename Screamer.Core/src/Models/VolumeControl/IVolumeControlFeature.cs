/*
 * Volume contract: read Muted and Volume, set volume, toggle or force mute through an optional
 * flag, and fade out.
 */
using System.Threading.Tasks;

namespace Screamer.Core.Models.VolumeControl;

public interface IVolumeControlFeature
{
  bool Muted { get; }

  double Volume { get; }

  void SetVolume(double volume);

  bool ToggleMute(bool? mute = null);

  Task FadeOutAsync();
}
