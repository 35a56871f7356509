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

	public (bool IsMatch, IReadOnlyList<Uri> Playlist) Parse(string playlist)
	{
		Guard.IsNotNull(playlist, nameof(playlist));

		if (!playlist.Contains("[playlist]"))
		{
			return (false, Array.Empty<Uri>());
		}

		// Each trimmed non-blank line is tried whole as an absolute URI. No key=value splitting is
		// done, and lines that fail are dropped.
		var uris = playlist
			.Split(_delimiter)
			.Select(line => (Val: line.Trim(), Next: (string?)null))
			.Where(line => !string.IsNullOrWhiteSpace(line.Val))
			.Select(line => UriHelper.CreateOrDefault(line.Val, UriKind.Absolute))
			.Where(static uri => uri is not null)
			.ToImmutableArray();

		return (!uris.IsEmpty, uris!);
	}
}
