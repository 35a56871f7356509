using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text.RegularExpressions;
using CommunityToolkit.Diagnostics;
using Screamer.Core.Models;

namespace Screamer.Core.Services.Playlists.Parsers;

public class RegexPlaylistParser : IPlaylistParser
{
	private static readonly Regex _urlRegex = RegexWithURL.UrlRegex;

	private readonly List<Regex> _regexList;

	/// <summary>
	/// Finds a content type named in a playlist, such as type="audio/aacp"; group 1 is the type.
	/// </summary>
	public static readonly Regex ContentTypeRegex = new(@"type\s*[=:]\s*[""']?(audio/[a-z0-9.+-]+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

	public RegexPlaylistParser()
	{
		_regexList = [ScreegRegex()];
	}

	/// <summary>
	/// Every match of every regex in the list is tried as an absolute URI. Success is true only if
	/// at least one of them parses.
	/// </summary>
	public (bool Success, IReadOnlyList<Uri> Urls) Parse(string playlist)
	{
		Guard.IsNotNull(playlist, nameof(playlist));

		var matches = _regexList
			.SelectMany(regex => regex.Matches(playlist).Cast<Match>(), (_, match) => match.Value);

		var uris = matches
			.Select(uri => UriHelper.CreateOrDefault(uri, UriKind.Absolute))
			.Where(static uri => uri is not null)
			.ToImmutableArray();

		return (!uris.IsEmpty, uris!);
	}

	private static Regex ScreegRegex()
	{
		return _urlRegex;
	}
}
