// Small math helpers: clamps, distances, normalisation with magnitude, rounding with a threshold.
using System;
using UnityEngine;

static class MathFix
{
    internal static int Clamp(int value, int min, int max)
    {
        return value < min ? min : value > max ? max : value;
    }

    internal static float Clamp(float value, float min, float max)
    {
        return value < min ? min : value > max ? max : value;
    }

    internal static double Clamp(double value, double min, double max)
    {
        return value < min ? min : value > max ? max : value;
    }

    internal static float SqrDistanceTo32_FIX(Vector3 a, Vector3 b)
    {
        float dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
        return dx * dx + dy * dy + dz * dz;
    }

    /// <summary>
    /// Widens each coordinate to double before subtracting, so the difference and its square keep
    /// more precision than the float version.
    /// </summary>
    internal static double SqrDistanceTo64_FIX(Vector3 a, Vector3 b)
    {
        double dx = (double)a.x - b.x, dy = (double)a.y - b.y, dz = (double)a.z - b.z;
        return dx * dx + dy * dy + dz * dz;
    }

    internal static float DistanceTo32_FIX(Vector3 a, Vector3 b)
    {
        return (float)Math.Sqrt(SqrDistanceTo32_FIX(a, b));
    }

    /// <summary>
    /// Vectors shorter than 1E-05 come back as zero instead of being divided by a tiny length, yet
    /// magnitude still reports the real length.
    /// </summary>
    internal static Vector3 Normalize_FIX(Vector3 v, out float magnitude)
    {
        magnitude = (float)Math.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
        return magnitude > 1E-05f ? v / magnitude : Vector3.zero;
    }

    internal static Vector3 Normalize_FIX(Vector3 v)
    {
        float magnitude;
        return Normalize_FIX(v, out magnitude);
    }

    internal static Vector2 Put(Rect rect, Vector2 point)
    {
        return new Vector2(Clamp(point.x, rect.xMin, rect.xMax), Clamp(point.y, rect.yMin, rect.yMax));
    }

    /// <summary>
    /// Rounds up only when the fractional part reaches threshold: with 0.6, 2.7 gives 3 and 2.5
    /// gives 2; for -1.3 the floor is -2 and the fraction 0.7, so it gives -1.
    /// </summary>
    internal static int RoundToInt(float value, float threshold)
    {
        int whole = (int)Math.Floor(value);
        return value - whole >= threshold ? whole + 1 : whole;
    }

    /// <summary>
    /// Equality within an absolute tolerance of 1E-05, so the tolerance does not scale with the
    /// size of a and b.
    /// </summary>
    internal static bool FixCompareTo(float a, float b)
    {
        return Math.Abs(a - b) < 1E-05f;
    }
}
