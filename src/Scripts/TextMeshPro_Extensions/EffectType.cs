// Text effect drawn by NicerOutline.
public enum EffectType
{
    /// <summary>
    /// Declaration order fixes the stored integer values, so append new effects last.
    /// </summary>
    Outline,
    OutlineX4,
    Shadow
}
