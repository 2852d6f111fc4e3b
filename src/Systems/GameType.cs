// The kind of game a session plays (GameAbstract.GetGameType).
public enum GameType
{
    /// <summary>
    /// This is the only value, so every GetGameType returns DotsBox.
    /// </summary>
    DotsBox
}
