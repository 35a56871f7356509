// Stand-in for the TinyLogger logging library, written from its callers in Screamer.Core.Desktop.

namespace TinyLogger;

/// <summary>One piece of a rendered log entry: its text, the value it came from and a colour hint.</summary>
public readonly struct MessageToken
{
	public MessageToken(object? value, string text, ConsoleColor? color = null)
	{
		Value = value;
		Text = text ?? string.Empty;
		Color = color;
	}

	/// <summary>The value the text was made from (the text itself for literal parts).</summary>
	public object? Value { get; }

	/// <summary>The text to write.</summary>
	public string Text { get; }

	/// <summary>The colour a console renderer should use, or null for the default colour.</summary>
	public ConsoleColor? Color { get; }

	public override string ToString() => Text ?? string.Empty;
}
