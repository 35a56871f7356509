namespace System;

public static class StringLimitExtensions
{
    /// <summary>
    /// The text cut to at most the given length, with an ellipsis at the end of a cut text.
    /// </summary>
    public static string? LimitString(this string? text, int length) =>
        text is null || text.Length <= length ? text : text.Substring(0, Math.Max(0, length - 1)) + "…";
}
