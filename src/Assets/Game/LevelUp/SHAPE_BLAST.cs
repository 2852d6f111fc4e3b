// The BLAST_SHAPE bonus: a blasted line whose dots form a shape of ShapeTypes (its cells as bits x + y*8 from the line's
// corner) counts toward the combo, scores the shape's bonus raised by its upgrades and is handed to the level-up window.
// Shape names for display, translated through TextManager.
using System.Collections.Generic;
using System.Linq;

class SHAPE_BLAST : GameExtension_Abstract
{
    GameDotsBox TargetGame;

    internal override void LevelCacheCompleted(GameAbstract game)
    {
        var param = game.currentSession.map.MapParamsStruct.GetBonus("BLAST_SHAPE");
        if (param == null || param.Value.CurrentValue == 0)
            return;

        TargetGame = (GameDotsBox)game;
        game.EVENTS.GameEvents.BlastLine += BlastLine;
        StaticField<LEVELSUP>.get.RefreshEXP(); // loads the shapes made and upgraded
    }

    void BlastLine(object sender, EventBlastGame eventBlastGame)
    {
        var coords = eventBlastGame.Coords.Keys;
        int minX = coords.Min(c => c.x), minY = coords.Min(c => c.y);
        if (coords.Max(c => c.x) - minX > 7 || coords.Max(c => c.y) - minY > 7)
            return;
        ulong value = 0;
        foreach (var c in coords)
            value |= 1ul << (c.x - minX + (c.y - minY) * 8);

        var levelsUp = StaticField<LEVELSUP>.get;
        foreach (var shape in levelsUp.shapesTypes.list)
            for (int i = 0; i < shape.Values.Length; i++)
                if ((shape.Values[i] | shape.ValuesFillAdd[i]) == value)
                {
                    eventBlastGame.targetShapeVal1 = shape.Values[i];
                    TargetGame.uimanager.AddScore(levelsUp.GetShape(shape.UniqueName, shape.Bonuses[i]));
                    levelsUp.PutShapes(new Dictionary<string, int[]> { { shape.UniqueName, new[] { shape.Bonuses[i] } } });
                    return;
                }
    }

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
