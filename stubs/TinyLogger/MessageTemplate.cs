// Stand-in for the TinyLogger logging library, written from its callers in Screamer.Core.Desktop.

using System.Collections;
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;

namespace TinyLogger;

/// <summary>
/// A parsed Microsoft.Extensions.Logging message template ("Playing {Station} at {Volume:P0}"):
/// literal parts and named holes with optional alignment and format.
/// </summary>
internal sealed class MessageTemplate
{
	private const int MaxCachedTemplates = 1024;
	private static readonly ConcurrentDictionary<string, MessageTemplate> Cache = new();

	private MessageTemplate(IReadOnlyList<Segment> segments)
	{
		Segments = segments;
	}

	public IReadOnlyList<Segment> Segments { get; }

	public static MessageTemplate Get(string template)
	{
		if (Cache.TryGetValue(template, out var parsed))
			return parsed;

		parsed = Parse(template);
		if (Cache.Count < MaxCachedTemplates)
			Cache.TryAdd(template, parsed);

		return parsed;
	}

	/// <summary>Formats a hole's value: invariant culture, "(null)" for null, enumerables joined with ", ".</summary>
	public static string FormatValue(object? value, string? format, int alignment)
	{
		var text = value switch
		{
			null => "(null)",
			string s => s,
			IFormattable f => f.ToString(format, CultureInfo.InvariantCulture),
			IEnumerable e => string.Join(", ", e.Cast<object?>().Select(item => FormatValue(item, format, 0))),
			_ => value.ToString() ?? string.Empty,
		};

		if (alignment > 0)
			return text.PadLeft(alignment);
		if (alignment < 0)
			return text.PadRight(-alignment);

		return text;
	}

	private static MessageTemplate Parse(string template)
	{
		var segments = new List<Segment>();
		var literal = new StringBuilder();
		var i = 0;
		while (i < template.Length)
		{
			var c = template[i];
			if ((c == '{' || c == '}') && i + 1 < template.Length && template[i + 1] == c)
			{
				// "{{" and "}}" are escaped braces.
				literal.Append(c);
				i += 2;
				continue;
			}

			var close = c == '{' ? template.IndexOf('}', i + 1) : -1;
			if (close < 0)
			{
				literal.Append(c);
				++i;
				continue;
			}

			if (literal.Length > 0)
			{
				segments.Add(Segment.Literal(literal.ToString()));
				literal.Clear();
			}

			segments.Add(ParseHole(template.Substring(i, close - i + 1)));
			i = close + 1;
		}

		if (literal.Length > 0)
			segments.Add(Segment.Literal(literal.ToString()));

		return new MessageTemplate(segments);
	}

	private static Segment ParseHole(string raw)
	{
		// raw is "{Name[,alignment][:format]}".
		var body = raw.Substring(1, raw.Length - 2);
		string? format = null;
		var colon = body.IndexOf(':');
		if (colon >= 0)
		{
			format = body.Substring(colon + 1);
			body = body.Substring(0, colon);
		}

		var alignment = 0;
		var comma = body.IndexOf(',');
		if (comma >= 0)
		{
			if (!int.TryParse(body.Substring(comma + 1).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out alignment))
				alignment = 0;
			body = body.Substring(0, comma);
		}

		return new Segment(body.Trim(), raw, format, alignment);
	}

	internal sealed class Segment
	{
		public Segment(string? name, string text, string? format, int alignment)
		{
			Name = name;
			Text = text;
			Format = format;
			Alignment = alignment;
		}

		/// <summary>The hole's property name, or null for a literal part.</summary>
		public string? Name { get; }

		/// <summary>The literal text, or for a hole its raw "{...}" text.</summary>
		public string Text { get; }

		public string? Format { get; }

		public int Alignment { get; }

		public static Segment Literal(string text) => new(null, text, null, 0);
	}
}
