// Stand-in for the TinyLogger logging library, written from its callers in Screamer.Core.Desktop.

namespace TinyLogger;

/// <summary>
/// Changes or adds values of a log entry before it is tokenized and rendered. Extenders run on
/// the logging thread, in the order they were added to <see cref="TinyLoggerOptions.Extenders"/>.
/// </summary>
public interface ILogExtender
{
	/// <summary>
	/// Changes the entry's values in place. The keys are the message template's property names
	/// plus "Timestamp", "LogLevel", "Category", "EventId", "Message" and, when there is one,
	/// "Exception".
	/// </summary>
	void Extend(Dictionary<string, object> data);
}
