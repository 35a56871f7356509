/*
 * Pulls stream URLs out of an extended M3U playlist: only the line right after each #EXTINF line
 * is tried as an absolute URI, and success means at least one parsed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using CommunityToolkit.Diagnostics;
using Screamer.Core.Models;

namespace Screamer.Core.Services.Playlists.Parsers;

public class ExtM3UPlaylistParser : IPlaylistParser
{
	private static readonly char[] _delimiter = ['\n', '\r'];

	public (bool Success, IReadOnlyList<Uri> Urls) Parse(string playlist)
	{
		Guard.IsNotNull(playlist, nameof(playlist));

		if (!playlist.Contains("#EXTM3U"))
		{
			return (false, Array.Empty<Uri>());
		}

		// Lines are split on both CR and LF, then trimmed with blanks dropped, so CRLF endings
		// leave no empty entries.
		var lines = playlist
			.Split(_delimiter)
			.Select(line => (Val: line.Trim(), Next: (string?)null))
			.Where(line => !string.IsNullOrWhiteSpace(line.Val))
			.Select(line => line.Val)
			.ToList();

		var entryUris = new List<Uri>();

		for (var i = 0; i < lines.Count; i++)
		{
			if (lines[i].Contains("#EXTINF"))
			{
				if (i + 1 < lines.Count)
				{
					var uri = UriHelper.CreateOrDefault(lines[i + 1], UriKind.Absolute);
					if (uri is not null)
					{
						entryUris.Add(uri);
						// Skips the URL line just used so it is not examined again.
						i += 1;
					}
				}
			}
		}

		var uris = entryUris.Where(static uri => uri is not null).ToImmutableArray();

		return (!uris.IsEmpty, uris!);
	}
}
