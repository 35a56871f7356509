using System.Text.Json.Serialization;
using Screamer.Core.Configuration.Settings.User;

namespace Screamer.Core.Configuration.Settings;

/// <summary>
/// Settings the user chooses; they follow the user, while DeviceSettings stay with the computer.
/// </summary>
public class UserSettings : IJsonOnDeserialized
{
	public UserInterfaceSettings UserInterface { get; set; } = new();

	public PlaybackSettings Playback { get; set; } = new();

	public PrivacySettings Privacy { get; set; } = new();

	public AudioSettings Audio { get; set; } = new();

	/// <summary>Ids of the favourite stations.</summary>
	public IReadOnlyList<string> Favorites { get; set; } = Array.Empty<string>();

	public void OnDeserialized()
	{
		// JSON that sets these to null would bypass the initializers.
		UserInterface ??= new();
		Playback ??= new();
		Privacy ??= new();
		Audio ??= new();
		Favorites ??= Array.Empty<string>();
	}
}
