// Stand-in for the TinyLogger logging library, written from its callers in Screamer.Core.Desktop.

namespace TinyLogger;

/// <summary>The keys of the values every log entry carries, besides its template's properties.</summary>
internal static class LogEntryKeys
{
	public const string Timestamp = "Timestamp";
	public const string LogLevel = "LogLevel";
	public const string Category = "Category";
	public const string EventId = "EventId";
	public const string Message = "Message";
	public const string Exception = "Exception";
	public const string OriginalFormat = "{OriginalFormat}";
}
