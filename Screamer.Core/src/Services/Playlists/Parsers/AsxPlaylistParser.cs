using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using CommunityToolkit.Diagnostics;

namespace Screamer.Core.Services.Playlists.Parsers;

public class AsxPlaylistParser : IPlaylistParser
{
	private enum State
	{
		NotInTag,
		ReadingTagName,
		ReadingTagAttributes,
		ReadingTagAttributeValue,
	}

	private sealed class Tag
	{
		public string Name { get; set; } = string.Empty;
		public Dictionary<string, string> Attributes { get; } = new(StringComparer.InvariantCultureIgnoreCase);
	}

	private static readonly char[] _tagNameDelimiter = [' ', '/', '>']; // this may be accurate, or there may be more delimiters. Observation shows these to be the most likely delimiters.
	private static readonly char[] _tagAttrDelimiter = [' ', '='];
	private static readonly char[] _tagAttrValueDelimiter = [' ', '>'];

	public (bool Success, IReadOnlyList<Uri> Urls) Parse(string playlist)
	{
		Guard.IsNotNull(playlist, nameof(playlist));

		if (playlist.IndexOf("<asx", StringComparison.InvariantCultureIgnoreCase) < 0)
		{
			// if [asx] tag is not present, bail early
			return (false, Array.Empty<Uri>());
		}

		// Only the ref tags of the entries, with an href that parses as an absolute URI, are kept.
		// Tag and attribute names are matched in any case.
		var entries = GetTags(playlist)
			.Where(tag => tag.Name.Equals("ref", StringComparison.InvariantCultureIgnoreCase))
			.Select(tag => new { Tag = tag, Href = tag.Attributes.TryGetValue("href", out var href) ? href : null })
			.Select(entry => Uri.TryCreate(entry.Href, UriKind.Absolute, out var uri) ? uri : null)
			.Where(uri => uri is not null)
			.ToImmutableArray();

		return (!entries.IsEmpty, entries!);
	}

	/// <summary>
	/// Collects each tag's name and attributes until '&gt;' or '/' and ignores text between tags.
	/// </summary>
	private static IEnumerable<Tag> GetTags(string text)
	{
		if (string.IsNullOrWhiteSpace(text))
		{
			// can't read tags from no text
			return [];
		}

		var state = State.NotInTag;
		var tags = new List<Tag>();
		Tag tag = new();
		string attrName = string.Empty;

		for (var i = 0; i < text.Length; i++)
		{
			switch (state)
			{
				case State.NotInTag:
					if (text[i] is not '<')
						// continue looking for opening tag
						continue;

					// we're in a tag
					state = State.ReadingTagName;
					tag = new();
					continue;

				case State.ReadingTagName:
					// This is the length of the name. For "<entry href", '<' is at 0 and i at 1,
					// and the space is at 6, giving 5. With no delimiter it comes out negative.
					var tagNameLength = text.IndexOfAny(_tagNameDelimiter, i + 1) - i;

					if (tagNameLength < 0)
					{
						// we can't support tags we can't parse. Return what we have
						return tags;
					}

					// prettify tag name
					tag.Name = text.Substring(i, tagNameLength).Trim();

					// advance
					i += tagNameLength;

					// advance white space if present
					for (; text[i] == ' '; i++)
					{
					}

					// get ready to get tag attribute
					state = State.ReadingTagAttributes;
					// Step back one so the loop's increment lands on the first non-space
					// character.
					i--;
					continue;

				case State.ReadingTagAttributes:
					// A '/' also closes the tag, so "/>" ends it and the trailing '>' is skipped
					// in NotInTag. A closing tag is read with the name "/entry", so it never
					// matches "entry".
					if (text[i] == '>' || text[i] == '/')
					{
						// close tag
						state = State.NotInTag;
						tags.Add(tag);
						continue;
					}

					// getting ready to read tag attributes
					var attrNameLength = text.IndexOfAny(_tagAttrDelimiter, i + 1) - i;

					if (attrNameLength < 0)
					{
						// we can't support tags we can't parse. Return what we have
						return tags;
					}

					// retrieve tag attribute name
					attrName = text.Substring(i, attrNameLength).Trim();

					i += attrNameLength;

					for (; text[i] == ' '; i++)
					{
					}

					// An attribute without '=' still sets attrName but gets no value.
					if (text[i] == '=')
					{
						// next token must be the value, and the value may or may not be wrapped in double quotes
						state = State.ReadingTagAttributeValue;
						i++;

						for (; text[i] == ' '; i++)
						{
						}
					}

					i--;
					continue;

				case State.ReadingTagAttributeValue:
					// This is the index of the value's last character. For "ab" with its opening
					// quote at 10, the closing quote is at 13, giving 12 and Substring(11, 2).
					var tagAttrValueEndIndex = text[i] == '"' ?
						text.IndexOf('"', i + 1) - 1 :
						text.IndexOfAny(_tagAttrValueDelimiter, i + 1) - 1;

					tag.Attributes![attrName!] = text[i] == '"' ?
						text.Substring(i + 1, tagAttrValueEndIndex - i) :
						text.Substring(i, tagAttrValueEndIndex - i + 1);

					// Quoted values resume after the closing quote, unquoted ones at their
					// delimiter.
					i = tagAttrValueEndIndex + (text[i] == '"' ? 2 : 1);

					for (; i < text.Length && text[i] == ' '; i++)
					{
					}

					state = State.ReadingTagAttributes;
					i--;
					continue;
			}
		}

		return tags;
	}
}
