using System.Text.RegularExpressions;

namespace Screamer.Core.Services.Playlists.Parsers;

/// <summary>
/// Finds web addresses in free text.
/// </summary>
public static class RegexWithURL
{
	/// <summary>
	/// One http or https address with its query; group 1 is the file extension of its path, such as ".aac", when it has one.
	/// </summary>
	public static readonly Regex UrlRegex = new(@"https?://[^\s""'<>]*?(\.[a-z0-9]{2,4})?(?:\?[^\s""'<>]*)?(?=[\s""'<>]|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
}
