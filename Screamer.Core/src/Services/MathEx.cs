/*
 * Treats two floats or doubles as equal when their absolute difference is strictly below a fixed
 * tolerance.
 */
using System;

namespace Screamer.Core.Services;

public static class MathEx
{
	public const float FloatPrecision = 1e-5f;

	public const double DoublePrecision = 1e-11;

	public static bool Equals(double a, double b)
	{
		return Math.Abs(a - b) < DoublePrecision;
	}

	public static bool Equals(float a, float b)
	{
		return Math.Abs(a - b) < FloatPrecision;
	}
}
