// Shape names for display, translated through TextManager.
static class SHAPE_BLAST
{
    internal static string ConvertToName(string uniqueName, bool fill)
    {
        TextManager t = StaticField<TextManager>.get;
        switch (uniqueName)
        {
            case "BOX": return fill ? t.S_FILLBOX : t.S_BOX;
            case "ROMB": return fill ? t.S_FILLROMB : t.S_ROMB;
            case "TRIANGLE": return t.S_TRIANGLE;
            case "SMALLTRIANGLE": return t.S_SMALLTRIANGLE;
            case "LINE": return t.S_LINE;
            case "LONGLINE": return t.S_LONGLINE;
            case "CROSS": return t.S_CROSS;
            case "OCTAGON": return t.S_OCTAGON;
            case "ZORRO": return t.S_ZORRO;
            case "ZIGZAG": return t.S_ZIGZAG;
            case "ANGLE": return t.S_ANGLE;
            case "CASSIOPEIA": return t.S_CASSIOPEIA;
            case "HEARTBEAT": return t.S_HEARTBEAT;
            case "ETERNAL": return t.S_ETERNAL;
            case "INTEGRAL": return t.S_INTEGRAL;
            default: return uniqueName;
        }
    }
}
