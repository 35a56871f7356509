/*
 * One set of cases pairs each parser with a playlist text and the single address it names. The
 * same data drives a second theory, which swaps that address for plain words and expects failure
 * and no addresses. A separate fact checks that a content type can be extracted from text.
 */
using Screamer.Core.Services.Playlists;
using Screamer.Core.Services.Playlists.Parsers;

namespace Screamer.Tests.Core;

public class PlaylistParserTests
{
	public static TheoryData<IPlaylistParser, string, string> Playlists => new()
	{
		{ new PlsPlaylistParser(), "[playlist]\nNumberOfEntries=1\nFile1=http://radio.test/live.mp3\nTitle1=Live\nLength1=-1\nVersion=2\n", "http://radio.test/live.mp3" },
		{ new ExtM3UPlaylistParser(), "#EXTM3U\n#EXTINF:-1,Live\nhttp://radio.test/live.mp3\n", "http://radio.test/live.mp3" },
		{ new AsxPlaylistParser(), "<asx version=\"3.0\"><entry><title>Live</title><ref href=\"http://radio.test/live.mp3\"/></entry></asx>", "http://radio.test/live.mp3" },
		{ new AsxPlaylistParser(), "<ASX VERSION=\"3.0\"><ENTRY><REF HREF=\"http://radio.test/live.mp3\"/></ENTRY></ASX>", "http://radio.test/live.mp3" },
		{ new RegexPlaylistParser(), "Listen at http://radio.test/live.aac?key=1 today", "http://radio.test/live.aac?key=1" },
	};

	[Theory]
	[MemberData(nameof(Playlists))]
	public void Each_playlist_kind_yields_the_stream_it_names(IPlaylistParser parser, string playlist, string expected)
	{
		var (success, urls) = parser.Parse(playlist);

		Assert.True(success);
		// Assert.Single also fails if the parser yields more than one address. The expected string
		// is compared as a Uri.
		Assert.Equal(new Uri(expected), Assert.Single(urls));
	}

	[Theory]
	[MemberData(nameof(Playlists))]
	public void Text_without_an_address_is_not_a_playlist(IPlaylistParser parser, string playlist, string expected)
	{
		// Replace swaps every occurrence of the address, so no copy of it is left for the parser
		// to find.
		var (success, urls) = parser.Parse(playlist.Replace(expected, "not an address"));

		Assert.False(success);
		Assert.Empty(urls);
	}

	[Fact]
	public void A_content_type_named_in_a_playlist_is_found()
	{
		Assert.True(Screamer.Core.Services.Endpoints.EndpointResolver.TryExtractContentType("<track type=\"audio/aacp\"/>", out var type));
		Assert.Equal("audio/aacp", type);
		// The same out variable is reused, and a bare address ending in .aac gives "audio/aac".
		Assert.True(Screamer.Core.Services.Endpoints.EndpointResolver.TryExtractContentType("http://radio.test/live.aac", out type));
		Assert.Equal("audio/aac", type);
	}
}
