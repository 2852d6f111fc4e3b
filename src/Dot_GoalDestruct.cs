
/// <summary>
/// Goal dot with a hit counter. Each blast lowers the counter by the blast power, then by any rage
/// points, and shows the new value on its text mesh. It then reports the damage to goal listeners
/// and plays a destroy or damage sound. OnBlast returns true only once the counter reaches zero,
/// and the dot returns false for BombEffect and EnableDestroy. Its tint comes from the current
/// skin's prefab hue with saturation raised by half.
/// </summary>
internal class Dot_GoalDestruct : Dot
{
    public TextMeshIntOvveride textMesh;
   
    private Protection.intCS count;
    internal override int MaxBlastPower { get { return count; } }

    internal override bool OnBlast(object sender, BlastArgs eventArgs)
    {
        if (WasDestroy)
            return false;
        base.OnBlast(sender, eventArgs);
        var oldCount = count;
        var newCount = System.Math.Max(count - eventArgs.Power, 0);
        // Rage only eats what the blast left: with count 5, power 2 and rage 4, the 3 left becomes
        // max(3 - 4, 0) = 0 and UsedPoint grows by 3, not 4.
        if (newCount != 0 && TargetGame.uimanager.rage.Count != 0)
        {
            var countBeforeRage = newCount;
            newCount = System.Math.Max(newCount - TargetGame.uimanager.rage.Count, 0);
            var diff = countBeforeRage - newCount;
            TargetGame.uimanager.rage.UsedPoint += diff;
            TargetGame.uimanager.PlayParticInCell(GoalParts.Ring, x, y);
        }
        textMesh.text = newCount;
        count.Set(newCount);
        // The reported damage covers both blast and rage, counted from the value before this
        // blast.
        TargetGame.EVENTS.GoalEvents.OnDamageTargetDot.Invoke(this, EventCoordArgs.Args(x, y, CompareID, oldCount - newCount));
        if (count == 0)
        {
            TargetGame.uimanager.PlayParticInCell(GoalParts.Destroy, x, y);
            StaticField<SoundManager>.get.OnDestroyTargetDot();
        }
        else
        {
            StaticField<SoundManager>.get.OnDamageTargetDot();
        }

        return count == 0;
    }

    internal override bool BombEffect
    {
        get
        {
            return false;
        }
    }
    internal override bool EnableDestroy
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Static scratch outputs for HUEGET, shared by all instances.
    /// </summary>
    static float h, s, v;
    protected override void OnChangeType()
    {
        TargetGame.currentDotInfo[CompareID].Prefab[TargetGame.currentSession.GetDotSkin].Prefab.HUEGET(out h, out s);
        HUE(h, s * 1.5f);
    }

    internal void SetCount(Protection.intCS count)
    {
        textMesh.text = count;
        this.count = count;
    }
}
