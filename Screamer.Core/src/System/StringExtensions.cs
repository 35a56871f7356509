namespace System;

public static class StringExtensions
{
	/// <summary>Tells whether the text holds the value, whatever the case of either.</summary>
	public static bool ContainsIgnoringCase(this string text, string value) => text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
}
