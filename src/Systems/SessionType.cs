// The mode a session was started from.
public enum SessionType
{
    Adventure,
    FreeStyle,
    TimeChallange,
    Tournament,
    Custom
}
