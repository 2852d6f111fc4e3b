// Axis-aligned bounds kept as lowest and highest corners.
using System;
using UnityEngine;

struct RectLowHi
{
    internal Vector2 low;
    internal Vector2 hi;

    internal RectLowHi(Vector2 low, Vector2 hi)
    {
        this.low = low;
        this.hi = hi;
    }

    /// <summary>
    /// Edges are inclusive, so rectangles that only touch along a side or at a corner count as
    /// intersecting.
    /// </summary>
    internal bool intersect(RectLowHi other)
    {
        return low.x <= other.hi.x && other.low.x <= hi.x && low.y <= other.hi.y && other.low.y <= hi.y;
    }

    /// <summary>
    /// Gives the smallest box holding both operands, from the per-axis minimum of the lows and
    /// maximum of the highs.
    /// </summary>
    public static RectLowHi operator +(RectLowHi a, RectLowHi b)
    {
        return new RectLowHi(new Vector2(Math.Min(a.low.x, b.low.x), Math.Min(a.low.y, b.low.y)),
            new Vector2(Math.Max(a.hi.x, b.hi.x), Math.Max(a.hi.y, b.hi.y)));
    }
}
