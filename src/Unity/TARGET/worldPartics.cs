// Keys of a game's world particle prefabs (GameAbstract.GetPartics).
public enum worldPartics
{
    /// <summary>
    /// Each value keys a particle prefab through GetPartics; reordering them changes their
    /// underlying numbers.
    /// </summary>
    CleaningDest,
    DestroyMission,
    Transfer,
    Explosion,
    Ring,
    LightingX,
    LightingY,
    MiniGameBlast
}
