/*
 * Tolerance comparisons for floating point, for example 1.0f and 1.000001f are equal, since the
 * difference is under the float tolerance.
 */
using System;

namespace Screamer.Core.System
{
    public static class MathEx
    {
        public const double DoublePrecision = 0.00000000001;

        public const float FloatPrecision = 0.00001f;

        public static bool Equals(double a, double b) => Math.Abs(a - b) < DoublePrecision;

        public static bool Equals(float a, float b) => Math.Abs(a - b) < FloatPrecision;
    }
}
