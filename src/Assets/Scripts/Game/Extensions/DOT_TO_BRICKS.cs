/*
 * When the map's TO_BRICK bonus is nonzero, each landed dot flagged AB_TO_BRICK checks the four
 * 2x2 squares that have it in a corner, starting from a random quadrant. If the other three cells
 * of a square hold intact dots of the same CompareID that pass the NearToTarget and BombEffect
 * checks and have no extension, all four cells are replaced by the brick prefab with CompareID
 * 111, with particles and a sound.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

class DOT_TO_BRICKS : GameExtension_Abstract
{
    GameDotsBox TargetGame;
    public Dot prefab;
    /// <summary>
    /// Static scratch vectors shared by every instance.
    /// </summary>
    static VectorI tempV, tempV2;
    /// <summary>
    /// Offsets to the other three cells of a 2x2 square: above, diagonal and to the right.
    /// </summary>
    static VectorI[] search = new VectorI[]
    { new VectorI(0, 1), new VectorI(1, 1), new VectorI(1, 0) };

    /// <summary>
    /// The flag pairs pick a quadrant: dir 0 keeps (+x,+y), 1 gives (+x,-y), 2 gives (-x,-y) and 3
    /// gives (-x,+y).
    /// </summary>
    static bool[] swapX = new bool[]
    { false, false, true, true };
    static bool[] swapY = new bool[]
    { false, true, true, false };

    internal override void LevelCacheCompleted(GameAbstract game)
    {
        var param = game.currentSession.map.MapParamsStruct.GetBonus("TO_BRICK");
        if (param == null || param.Value.CurrentValue == 0)
            return;

        game.EVENTS.GameEvents.OnDotFalled += OnDotFalled;
        TargetGame = (GameDotsBox)game;
    }

    void OnDotFalled(object sender, EventDotFall eventDotFall)
    {
        if (!eventDotFall.dot.AB_TO_BRICK || eventDotFall.dot.WasDestroy)
            return;
        // The random start keeps the check from always favouring the same quadrant when several
        // qualify.
        int random = MyRandom.Range(0, 4);
        tempV.Set(eventDotFall.dot.x, eventDotFall.dot.y);
        for (int dir = 0; dir < 4; dir++)
        {
            for (int i = 0; i < search.Length; i++)
            {
                tempV2 = search[i];
                if (swapX[(dir + random) % 4])
                    tempV2.x = -tempV2.x;
                if (swapY[(dir + random) % 4])
                    tempV2.y = -tempV2.y;
                tempV2 += tempV;
                // Any failed check breaks out to the next quadrant rather than ending the search.
                if (!TargetGame.ValidCoordiante_AllGrid(0, tempV2))
                    break;
                var neighbour = TargetGame.GRID(tempV2.x, tempV2.y);
                if (!neighbour || !neighbour.NearToTarget || neighbour.WasDestroy || !neighbour.BombEffect || neighbour.Extension != null)
                    break;
                if (eventDotFall.dot.CompareID != neighbour.CompareID)
                    break;
                // Reached only after all three neighbours of this quadrant passed.
                if (i == search.Length - 1)
                {
                    SwapToBrick(tempV, (dir + random) % 4);
                    return;
                }
            }
        }
    }

    void SwapToBrick(VectorI startV, int dir)
    {
        {
            // The ID is written onto the prefab itself before the four copies are created.
            prefab.CompareID = 111;
            {
                TargetGame.GRID(startV).DestroyEntity();
                TargetGame.CreateGridObject(prefab, startV.x, startV.y);
                TargetGame.uimanager.PlayParticInCell(GoalParts.ClearingDest, startV);
                TargetGame.uimanager.PlayDestrouPartics(startV);
            }
            for (int i = 0; i < search.Length; i++)
            {
                tempV2 = search[i];
                if (swapX[dir])
                    tempV2.x = -tempV2.x;
                if (swapY[dir])
                    tempV2.y = -tempV2.y;
                tempV2 += startV;

                TargetGame.GRID(tempV2).DestroyEntity();
                TargetGame.CreateGridObject(prefab, tempV2.x, tempV2.y);

                TargetGame.uimanager.PlayParticInCell(GoalParts.ClearingDest, tempV2);
                TargetGame.uimanager.PlayDestrouPartics(tempV2);
            }

            SoundManager.instance.OnSwapToBricks();
        }
    }
}
