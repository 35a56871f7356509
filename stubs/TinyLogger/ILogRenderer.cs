// Stand-in for the TinyLogger logging library, written from its callers in Screamer.Core.Desktop.

namespace TinyLogger;

/// <summary>
/// Writes finished log entries somewhere (console, file, ...). Renderers are called one entry at
/// a time, in logging order, from the logger's single background thread.
/// </summary>
public interface ILogRenderer
{
	/// <summary>Writes one log entry.</summary>
	Task Render(TokenizedMessage message);

	/// <summary>
	/// Writes out anything the renderer buffered. Called whenever the queue of entries runs empty
	/// and once more when the logger provider is disposed.
	/// </summary>
	Task Flush();
}
