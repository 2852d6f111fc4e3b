// Cached Vector2 directions.
using UnityEngine;

/// <summary>
/// Fixed unit directions along the x and y axes, held as readonly fields.
/// </summary>
static class MyVector2
{
    internal static readonly Vector2 up = new Vector2(0f, 1f);
    internal static readonly Vector2 down = new Vector2(0f, -1f);
    internal static readonly Vector2 left = new Vector2(-1f, 0f);
    internal static readonly Vector2 right = new Vector2(1f, 0f);
}
