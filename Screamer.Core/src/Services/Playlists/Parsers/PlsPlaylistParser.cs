using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using CommunityToolkit.Diagnostics;
using Screamer.Core.Models;

namespace Screamer.Core.Services.Playlists.Parsers;

public class PlsPlaylistParser : IPlaylistParser
{
	private static readonly char[] _delimiter = ['\n', '\r'];

	public (bool Success, IReadOnlyList<Uri> Urls) Parse(string playlist)
	{
		Guard.IsNotNull(playlist, nameof(playlist));

		if (!playlist.Contains("[playlist]"))
		{
			return (false, Array.Empty<Uri>());
		}

		// The value of each non-blank line, after its first '=', is tried as an absolute URI, so
		// File1=... entries count, and lines that fail are dropped.
		var uris = playlist
			.Split(_delimiter)
			.Select(line => (Val: line.Substring(line.IndexOf('=') + 1).Trim(), Next: (string?)null))
			.Where(line => !string.IsNullOrWhiteSpace(line.Val))
			.Select(line => UriHelper.CreateOrDefault(line.Val, UriKind.Absolute))
			.Where(static uri => uri is not null)
			.ToImmutableArray();

		return (!uris.IsEmpty, uris!);
	}
}
