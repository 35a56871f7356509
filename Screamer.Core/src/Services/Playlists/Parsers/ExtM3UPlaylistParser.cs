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

		var split = playlist
			.Split(_delimiter)
			.Select(line => (Val: line.Trim(), Next: (string?)null))
			.Where(line => !string.IsNullOrWhiteSpace(line.Val))
			.Select(line => line.Val)
			.ToList();

		var x = new List<Uri>();

		// Only the line right after an #EXTINF line is taken, and only if it is an absolute URI.
		// It is then skipped so it is not scanned again. Other URI lines are ignored.
		for (var i = 0; i < split.Count; i++)
		{
			if (split[i].Contains("#EXTINF"))
			{
				if (i + 1 < split.Count)
				{
					var uri = UriHelper.CreateOrDefault(split[i + 1], UriKind.Absolute);
					if (uri is not null)
					{
						x.Add(uri);
						i += 1;
					}
				}
			}
		}

		var uris = x.Where(static uri => uri is not null).ToImmutableArray();

		return (!uris.IsEmpty, uris!);
	}
}
