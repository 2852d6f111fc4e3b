// List indexes of MapSkin.GetList.
internal static class MapSkinList
{
    /// <summary>
    /// Index 3 is the Destroy list, where GenerateWorld reads MOVE sprites.
    /// </summary>
    internal const int MOVE = 3;
}
