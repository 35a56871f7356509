/*
 * Holds one immutable log entry for display: header, message, brush and a timestamp turned into
 * text once, at construction.
 */
using System;
using System.Windows.Media;

namespace Screamer.Ui.Desktop.Views.Tabs.Log;

public class LogItem
{
	public string Timestamp { get; }
	public string Header { get; }
	public string Message { get; }
	public SolidColorBrush Foreground { get; }

	public LogItem(string header, string message, SolidColorBrush foreground, DateTime? timestamp = default)
	{
		Header = header;
		Message = message;
		// A missing timestamp falls back to the current local time, formatted with the current
		// culture's long time pattern.
		Timestamp = (timestamp ?? DateTime.Now).ToLongTimeString();
		Foreground = foreground;
	}
}
