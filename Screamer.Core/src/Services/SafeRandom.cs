using System;

namespace Screamer.Core.Services;

/// <summary>
/// The default System.Random is not thread safe, this class is.
/// </summary>
public static class SafeRandom
{
    private static readonly Random Random = new();

    /// <summary>
    /// Non-Negative, Exclusive.
    /// </summary>
    public static int Next(int maxValue)
    {
        // Both overloads lock the same private instance, so no two callers run inside Random at
        // once.
        lock (Random)
        {
            return Random.Next(maxValue);
        }
    }

    /// <summary>
    /// Inclusive minimum, exclusive maximum.
    /// </summary>
    public static int Next(int minValue, int maxValue)
    {
        lock (Random)
        {
            return Random.Next(minValue, maxValue);
        }
    }
}
