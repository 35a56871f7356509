namespace Screamer.Core.Configuration.Settings.User;

public class AudioSettings
{
	public bool CompressorEnabled { get; set; }

	/// <summary>Stereo separation from 0 (mono) to 1 (full stereo).</summary>
	public float StereoSeparation { get; set; } = 1;
}
