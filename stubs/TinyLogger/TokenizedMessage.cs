// Stand-in for the TinyLogger logging library, written from its callers in Screamer.Core.Desktop.

using System.Globalization;
using Microsoft.Extensions.Logging;

namespace TinyLogger;

/// <summary>
/// One log entry, after the extenders ran, ready to be written as a list of tokens.
/// </summary>
public sealed class TokenizedMessage
{
	private const string Indent = "      ";
	private const ConsoleColor ValueColor = ConsoleColor.Cyan;

	private readonly IReadOnlyDictionary<string, object> _data;
	private readonly MessageTemplate? _template;
	private readonly bool _singleLine;
	private readonly string? _timestampFormat;
	private readonly IReadOnlyList<KeyValuePair<Func<Exception, string>, ConsoleColor>> _signatures;

	internal TokenizedMessage(IReadOnlyDictionary<string, object> data, MessageTemplate? template, TinyLoggerOptions options)
	{
		_data = data;
		_template = template;
		_singleLine = options.SingleLine;
		_timestampFormat = options.TimestampFormat;
		_signatures = options.Signatures.Items.ToArray();
	}

	/// <summary>
	/// Rents a pooled list filled with the entry's tokens, ending with a line break. Dispose the
	/// lease to give the list back.
	/// </summary>
	public TokenListLease RentMessageTokenList() => TokenListLease.Rent(Fill);

	private void Fill(List<MessageToken> tokens)
	{
		// Header: [timestamp]level: category[event id]
		if (!string.IsNullOrEmpty(_timestampFormat) && _data.TryGetValue(LogEntryKeys.Timestamp, out var timestamp) && timestamp is IFormattable stamp)
			tokens.Add(new MessageToken(timestamp, stamp.ToString(_timestampFormat, CultureInfo.InvariantCulture)));

		var level = _data.TryGetValue(LogEntryKeys.LogLevel, out var levelValue) && levelValue is LogLevel logLevel ? logLevel : LogLevel.None;
		tokens.Add(new MessageToken(level, LevelText(level), LevelColor(level)));
		tokens.Add(Literal(": "));

		if (_data.TryGetValue(LogEntryKeys.Category, out var category))
			tokens.Add(new MessageToken(category, Clean(MessageTemplate.FormatValue(category, null, 0))));

		if (_data.TryGetValue(LogEntryKeys.EventId, out var e) && e is EventId eventId && (eventId.Id != 0 || eventId.Name != null))
			tokens.Add(new MessageToken(eventId, "[" + eventId.Id.ToString(CultureInfo.InvariantCulture) + "]"));

		tokens.Add(_singleLine ? Literal(" ") : Literal(Environment.NewLine + Indent));

		// Message: the template with each hole filled from the (extended) values.
		if (_template != null)
		{
			foreach (var segment in _template.Segments)
			{
				if (segment.Name == null)
					tokens.Add(Literal(Clean(segment.Text)));
				else if (_data.TryGetValue(segment.Name, out var value))
					tokens.Add(new MessageToken(value, Clean(MessageTemplate.FormatValue(value, segment.Format, segment.Alignment)), ValueColor));
				else
					tokens.Add(Literal(Clean(segment.Text)));
			}
		}
		else if (_data.TryGetValue(LogEntryKeys.Message, out var message))
		{
			tokens.Add(new MessageToken(message, Clean(MessageTemplate.FormatValue(message, null, 0))));
		}

		// Exception: the signatures, then the exception itself.
		if (_data.TryGetValue(LogEntryKeys.Exception, out var ex) && ex is Exception exception)
		{
			tokens.Add(_singleLine ? Literal(" ") : Literal(Environment.NewLine));
			foreach (var signature in _signatures)
			{
				string? text;
				try
				{
					text = signature.Key(exception);
				}
				catch (Exception failure)
				{
					InternalErrors.Report("An exception signature failed", failure);
					continue;
				}

				if (string.IsNullOrEmpty(text))
					continue;

				tokens.Add(new MessageToken(exception, Flatten(text!), signature.Value));
				tokens.Add(Literal(" "));
			}

			tokens.Add(new MessageToken(exception, Flatten(exception.ToString())));
		}

		tokens.Add(Literal(Environment.NewLine));
	}

	private static MessageToken Literal(string text) => new(text, text);

	/// <summary>Single line: line breaks become spaces. Otherwise later lines are indented under the message.</summary>
	private string Clean(string text) => _singleLine ? Flatten(text) : ReplaceLineBreaks(text, Environment.NewLine + Indent);

	private string Flatten(string text) => _singleLine ? ReplaceLineBreaks(text, " ") : text;

	private static string ReplaceLineBreaks(string text, string replacement)
	{
		if (text.IndexOf('\n') < 0 && text.IndexOf('\r') < 0)
			return text;

		return text.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", replacement);
	}

	private static string LevelText(LogLevel level) => level switch
	{
		LogLevel.Trace => "trce",
		LogLevel.Debug => "dbug",
		LogLevel.Information => "info",
		LogLevel.Warning => "warn",
		LogLevel.Error => "fail",
		LogLevel.Critical => "crit",
		_ => "none",
	};

	private static ConsoleColor? LevelColor(LogLevel level) => level switch
	{
		LogLevel.Trace => ConsoleColor.Gray,
		LogLevel.Debug => ConsoleColor.Gray,
		LogLevel.Information => ConsoleColor.DarkGreen,
		LogLevel.Warning => ConsoleColor.Yellow,
		LogLevel.Error => ConsoleColor.Red,
		LogLevel.Critical => ConsoleColor.Magenta,
		_ => null,
	};
}
