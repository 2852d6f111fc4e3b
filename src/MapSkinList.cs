// List indexes of MyMapSkin.GetList.
internal static class MapSkinList
{
    internal const int MOVE = 3;
}
