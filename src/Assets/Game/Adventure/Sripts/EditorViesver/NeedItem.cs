// Which counter a star lock checks.
public enum NeedItem
{
    Star,
    Exp
}
