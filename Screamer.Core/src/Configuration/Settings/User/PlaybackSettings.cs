/*
 * Switches for playback that resumes or stops by itself, and for computer sleep.
 */
namespace Screamer.Core.Configuration.Settings.User;

public class PlaybackSettings
{
	public bool AutoResumeOnStart { get; set; }

	public bool AutoStopWhenMuted { get; set; }

	public bool AutoStopWhenWorkspaceIsLocked { get; set; }

	public bool PreventComputerSleep { get; set; }
}
