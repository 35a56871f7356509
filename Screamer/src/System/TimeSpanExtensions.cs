namespace System;

public static class TimeSpanExtensions
{
    /// <summary>
    /// A time as minutes and seconds, with hours in front when there are any: "1:23", "1:02:03".
    /// </summary>
    public static string ToShortString(this TimeSpan time) =>
        time.TotalHours >= 1
            ? $"{(int)time.TotalHours}:{time.Minutes:00}:{time.Seconds:00}"
            : $"{time.Minutes}:{time.Seconds:00}";
}
