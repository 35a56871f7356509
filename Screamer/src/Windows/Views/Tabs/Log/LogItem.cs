/*
 * Immutable log row for display, holding a header, a message, a brush and a preformatted time.
 */
using System;
using System.Windows.Media;

namespace Screamer.Windows.Views.Tabs.Log
{
    public class LogItem
    {
        public LogItem(string header, string message, SolidColorBrush foreground, DateTime? timestamp = null)
        {
            Header = header;
            Message = message;
            // With no timestamp given, the current local time is used; it is stored as a long-time
            // string, so the date is dropped.
            Timestamp = (timestamp ?? DateTime.Now).ToLongTimeString();
            Foreground = foreground;
        }

        public string Timestamp { get; }

        public string Header { get; }

        public string Message { get; }

        public SolidColorBrush Foreground { get; }
    }
}
