namespace Screamer.Core.Configuration.Settings.User;

public class UserInterfaceSettings
{
	/// <summary>Refresh rates the level meter offers, in Hz; 0 is off.</summary>
	public static IReadOnlyList<int> VisualizationFrequencies { get; } = [0, 15, 30, 60];

	public bool AlwaysOnTop { get; set; }

	public bool DisableAddFavoriteNotification { get; set; }

	public bool HideWhenClosed { get; set; }

	public bool HideWhenMinimized { get; set; }

	public bool ReverseLogList { get; set; }

	public bool ShowAlbumArt { get; set; } = true;

	public bool ShowFavoritesOnly { get; set; }

	public bool ShowLogOnConnect { get; set; }

	public bool ShowStationsOnStartup { get; set; }

	public bool SystemNotificationOnTrackChange { get; set; }

	/// <summary>Refresh rate of the level meter in Hz; 0 turns it off.</summary>
	public int VisualizationFrequency { get; set; } = 60;
}
