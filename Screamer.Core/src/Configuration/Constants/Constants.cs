using Screamer.Core.Configuration.Constants;
namespace Screamer.Core;

public static class Constants
{
	/// <summary>Format version of the stored station list; a stored list of another version is not used.</summary>
	public const string ApiListVersion = "2";

	/// <summary>Tag of the ad hoc stations made from an address the user opened.</summary>
	public const string PlayerTag = "player";

	/// <summary>Start of the id of every station the user made.</summary>
	public const string UserPrefix = DirectoryTags.UserStationIdPrefix;
}
