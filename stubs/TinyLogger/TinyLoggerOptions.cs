// Stand-in for the TinyLogger logging library, written from its callers in Screamer.Core.Desktop.

namespace TinyLogger;

/// <summary>Settings for the loggers registered by <see cref="TinyLoggerExtensions.AddTinyLogger"/>.</summary>
public class TinyLoggerOptions
{
	/// <summary>
	/// True writes each entry on one line: line breaks in the message and the exception become
	/// spaces. False writes the header on one line, the message indented below it and the
	/// exception after that.
	/// </summary>
	public bool SingleLine { get; set; }

	/// <summary>
	/// Format of the local timestamp at the start of each entry (invariant culture), written as it
	/// is, so it carries its own trailing separator. Null or empty writes no timestamp.
	/// </summary>
	public string? TimestampFormat { get; set; }

	/// <summary>Every entry is handed to each of these renderers, in this order.</summary>
	public IList<ILogRenderer> Renderers { get; } = new List<ILogRenderer>();

	/// <summary>Every entry is run through each of these extenders, in this order, before rendering.</summary>
	public IList<ILogExtender> Extenders { get; } = new List<ILogExtender>();

	/// <summary>Short, coloured texts written in front of an entry's exception.</summary>
	public SignatureCollection Signatures { get; } = new();
}
