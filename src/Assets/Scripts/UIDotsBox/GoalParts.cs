// Particle effects UIDotsBox.PlayParticInCell plays in a cell.
public enum GoalParts
{
    ClearingDest,
    Destroy,
    TransferComplete,
    Bomb,
    Ring,
    LightingHorisontal,
    LightingVertical
}
