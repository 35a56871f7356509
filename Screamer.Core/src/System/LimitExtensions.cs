namespace System;

public static class LimitExtensions
{
	/// <summary>Returns the value clamped into the range from min to max.</summary>
	public static int Limit(this int value, int min, int max) => value < min ? min : value > max ? max : value;

	/// <summary>Returns the value clamped into the range from min to max.</summary>
	public static long Limit(this long value, long min, long max) => value < min ? min : value > max ? max : value;

	/// <summary>Returns the value clamped into the range from min to max.</summary>
	public static double Limit(this double value, double min, double max) => value < min ? min : value > max ? max : value;
}
