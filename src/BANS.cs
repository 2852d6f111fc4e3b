// Which ad service a banner comes from.
public enum BANS
{
    ADMOB,
    UNITY
}
