// Stand-in for the BASS audio library's .NET wrapper (ManagedBass), written from the callers in Screamer.Audio.BassAudio.
namespace ManagedBass;

/// <summary>An output device as reported by <see cref="Bass.GetDeviceInfo"/>.</summary>
public readonly struct DeviceInfo
{
	internal DeviceInfo(string name, string? driver, bool isDefault, bool isInitialized)
	{
		Name = name;
		Driver = driver;
		IsDefault = isDefault;
		IsInitialized = isInitialized;
	}

	/// <summary>Description shown to the user.</summary>
	public string Name { get; }

	/// <summary>Stable device id; null for the "No sound" device.</summary>
	public string? Driver { get; }

	public bool IsDefault { get; }

	public bool IsInitialized { get; }
}
