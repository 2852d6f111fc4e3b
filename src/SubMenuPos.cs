// Where a sub menu slides: off to the left, shown in the centre, off to the right.
public enum SubMenuPos
{
    /// <summary>
    /// OpenWindow parks the previous menu here while the new one is centred.
    /// </summary>
    Left,
    Center,
    /// <summary>
    /// _BackAction sends the closing menu here and re-centres the previous one.
    /// </summary>
    Right
}
