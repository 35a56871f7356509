using System;

namespace Screamer.Core.Services.System
{
    /// <summary>
    /// Shares one Random across threads, because Random itself is not thread-safe.
    /// </summary>
    public static class SafeRandom
    {
        /// <summary>
        /// Created once per process, so callers never build instances seeded close together.
        /// </summary>
        private static readonly Random random = new();

        /// <summary>
        /// Returns a nonnegative random number less than the specified maximum.
        /// </summary>
        /// <param name="maxValue">
        /// The exclusive upper bound of the random number to be generated.
        /// maxValue must be greater than or equal to zero.
        /// </param>
        public static int Next(int maxValue)
        {
            // Every call locks the same instance, so concurrent callers never corrupt its internal
            // state.
            lock (random)
            {
                return random.Next(maxValue);
            }
        }

        /// <summary>
        /// Returns a random number within a specified range.
        /// </summary>
        /// <param name="minValue">
        /// The inclusive lower bound of the random number returned
        /// </param>
        /// <param name="maxValue">
        /// The exclusive upper bound of the random number returned.
        /// maxValue must be greater than or equal to minValue.
        /// </param>
        public static int Next(int minValue, int maxValue)
        {
            // Same lock as the single-bound overload, so both overloads stay serialized against
            // each other.
            lock (random)
            {
                return random.Next(minValue, maxValue);
            }
        }
    }
}
