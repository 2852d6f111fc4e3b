// Cached Vector3 constants and interpolation helpers.
using UnityEngine;

static class MyVector3
{
    internal static readonly Vector3 zero = new Vector3(0f, 0f, 0f);
    internal static readonly Vector3 one = new Vector3(1f, 1f, 1f);
    internal static readonly Vector3 forward = new Vector3(0f, 0f, 1f);

    /// <summary>
    /// A t outside 0..1 extrapolates: from (0,0,0) to (1,0,0) with t = 2 gives (2,0,0), whereas
    /// Lerp clamps t first.
    /// </summary>
    internal static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t)
    {
        return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
    }

    internal static Vector3 Lerp(Vector3 a, Vector3 b, float t)
    {
        return LerpUnclamped(a, b, MathFix.Clamp(t, 0f, 1f));
    }

    /// <summary>
    /// Steps at most maxDistanceDelta along the line and lands exactly on target once it is within
    /// reach: from (0,0,0) toward (10,0,0) with 3, it returns (3,0,0).
    /// </summary>
    internal static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
    {
        Vector3 delta = target - current;
        float distance = MathFix.DistanceTo32_FIX(current, target);
        if (distance <= maxDistanceDelta || distance == 0f)
            return target;
        return current + delta / distance * maxDistanceDelta;
    }
}
