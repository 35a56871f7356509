namespace Screamer.Core.Configuration.Constants;

/// <summary>
/// Starts of station ids, one per provider, so ids of different providers never collide.
/// </summary>
public static class DirectoryTags
{
	public const string PresetStationIdPrefix = "preset:";

	public const string PublicStationIdPrefix = "api-";

	public const string UserStationIdPrefix = "user-";
}
