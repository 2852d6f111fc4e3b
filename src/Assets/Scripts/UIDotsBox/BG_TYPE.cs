// EventCoordArgs.type values for background cells.
internal static class BG_TYPE
{
    internal const int GOALCLEAR = 15;
}
