// The game's own random source: ranges with exclusions and weighted picks.
using System;
using System.Collections.Generic;

static class MyRandom
{
    internal static Random Take = new Random();

    internal static void Init()
    {
        Take = new Random();
    }

    /// <summary>
    /// max is exclusive; when max is not above min, the call returns min instead of throwing.
    /// </summary>
    internal static int Range(int min, int max)
    {
        return max <= min ? min : Take.Next(min, max);
    }

    internal static bool NextBool()
    {
        return Take.Next(2) == 0;
    }

    /// <summary>
    /// Weights at or below zero are skipped. With {1,0,3} the sum is 4; a draw of 2.5 subtracts 1
    /// at index 0 leaving 1.5, skips index 1, then subtracts 3 at index 2 and returns 2. A set with
    /// no positive weight falls back to a uniform index.
    /// </summary>
    internal static int NextInt(float[] weights)
    {
        float sum = 0f;
        foreach (float w in weights)
            sum += Math.Max(0f, w);
        if (sum <= 0f)
            return Range(0, weights.Length);
        double pick = Take.NextDouble() * sum;
        int last = 0;
        for (int i = 0; i < weights.Length; i++)
        {
            if (weights[i] <= 0f)
                continue;
            last = i;
            pick -= weights[i];
            if (pick < 0)
                return i;
        }
        // Reached only if rounding leaves pick at or above zero, and then the last positive weight
        // wins.
        return last;
    }

    internal static int RangeEx(int min, int max, SortedList<int, int> exclude)
    {
        return RangeEx(min, max, v => exclude.ContainsKey(v));
    }

    internal static int RangeEx(int min, int max, int[] exclude)
    {
        return RangeEx(min, max, v => Array.IndexOf(exclude, v) != -1);
    }

    internal static int RangeEx(int min, int max, int[] exclude, int[] excludeSecond)
    {
        Func<int, bool> both = v => Array.IndexOf(exclude, v) != -1 || Array.IndexOf(excludeSecond, v) != -1;
        // When the two lists together exclude every value, only the first list is applied.
        return CountAllowed(min, max, both) == 0 ? RangeEx(min, max, exclude) : RangeEx(min, max, both);
    }

    static int CountAllowed(int min, int max, Func<int, bool> excluded)
    {
        int count = 0;
        for (int v = min; v < max; v++)
            if (!excluded(v))
                count++;
        return count;
    }

    /// <summary>
    /// Counts the allowed values, draws one position among them and walks to it: for 0..5 excluding
    /// {1,3} the allowed values are 0, 2 and 4, so a draw of 1 returns 2. If nothing is allowed,
    /// the exclusions are ignored.
    /// </summary>
    static int RangeEx(int min, int max, Func<int, bool> excluded)
    {
        int allowed = CountAllowed(min, max, excluded);
        if (allowed == 0)
            return Range(min, max);
        int pick = Take.Next(allowed);
        for (int v = min; v < max; v++)
        {
            if (excluded(v))
                continue;
            if (pick-- == 0)
                return v;
        }
        return max - 1;
    }
}
