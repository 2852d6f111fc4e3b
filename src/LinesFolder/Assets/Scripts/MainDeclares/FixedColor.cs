// Serializable colour stored as four bytes.
using System;
using UnityEngine;

[Serializable]
struct FixedColor
{
    [SerializeField] byte r, g, b, a;

    public static implicit operator FixedColor(Color c)
    {
        Color32 c32 = c;
        return new FixedColor { r = c32.r, g = c32.g, b = c32.b, a = c32.a };
    }
}
