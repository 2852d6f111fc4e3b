/// <summary>
/// Dot whose selectability and bomb reaction come from public fields; bombs affect it by default,
/// selection does not.
/// </summary>
internal class Dot_BrickCustom : Dot
{
    public bool IS_SELECTABLE;
    public bool BOMB_EFFECT = true;

    internal override bool BombEffect
    {
        get
        {
            return BOMB_EFFECT;
        }
    }
    internal override bool IsSelectable
    {
        get
        {
            return IS_SELECTABLE;
        }
    }

}
