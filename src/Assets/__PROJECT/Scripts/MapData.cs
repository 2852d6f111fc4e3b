using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

static class MapData
{
/// <summary>
/// Keeps the per-key bonus tables and every step of map generation; it holds no per-map state, so
/// one instance can generate many maps.
/// </summary>
internal class MapGenerator
{
    internal struct MapBonusTemp
    {
        internal int MaxValue;
    }

    /// <summary>
    /// Default bonus values, keyed by bonus name; CheckBonusKeys copies any key a map's bonus list
    /// lacks from here.
    /// </summary>
    internal Dictionary<string, MapBonusItem> REF_BONUS;
    /// <summary>
    /// Upper bound for each bonus, keyed by the same names as REF_BONUS.
    /// </summary>
    internal Dictionary<string, MapBonusTemp> _BONUS_MAX;

    public MapGenerator()
    {
        REF_BONUS = new Dictionary<string, MapBonusItem>(4)
        {
            {"TO_BRICK", new MapBonusItem{CurrentValue = 0}},
            {"TO_MULTY", new MapBonusItem{CurrentValue = 1}},
            {"TO_ITEM", new MapBonusItem{CurrentValue = 0}},
            {"BLAST_SHAPE", new MapBonusItem{CurrentValue = 1}},
            {"RAGE", new MapBonusItem{CurrentValue = 1}}
        };

        _BONUS_MAX = new Dictionary<string, MapBonusTemp>(4)
        {
            {"TO_BRICK", new MapBonusTemp{MaxValue = 1}},
            {"TO_MULTY", new MapBonusTemp{MaxValue = 3}},
            {"TO_ITEM", new MapBonusTemp{MaxValue = 3}},
            {"BLAST_SHAPE", new MapBonusTemp{MaxValue = 1}},
            {"RAGE", new MapBonusTemp{MaxValue = 3}}
        };
    }
    /// <summary>
    /// Picks the counts from the first goal: Score and Time use destroy count index 0 and the
    /// reference spawn-time index. Supply uses 2 and the reference + 2, and Destroy and Cleaning
    /// use 4 and the reference + 2. For example, a reference spawn index of 5 with a Supply goal
    /// gives 7. Other goal values leave diff untouched. The reference is the GameManager entry with
    /// the same DifficultTarget; LINQ First throws if there is none.
    /// </summary>
    internal DifficultStruct SetDefaultCounts(GoalType goal, DifficultStruct diff)
    {
        DifficultStruct timeRef = StaticField<GameManager>.get.TimeChallangeDifficults.First(d => d.DifficultTarget == diff.DifficultTarget);
        switch (goal)
        {
            case GoalType.Score:
                diff.DestroyCountIndex.Set(0);
                diff.DestrouSpawnTimeIndex.Set(timeRef.DestrouSpawnTimeIndex);
                break;
            case GoalType.Time:
                diff.DestroyCountIndex.Set(0);
                diff.DestrouSpawnTimeIndex.Set(timeRef.DestrouSpawnTimeIndex);
                break;
            case GoalType.Supply:
                diff.DestroyCountIndex.Set(2);
                diff.DestrouSpawnTimeIndex.Set(timeRef.DestrouSpawnTimeIndex + 2);
                break;
            case GoalType.Destroy:
                diff.DestroyCountIndex.Set(4);
                diff.DestrouSpawnTimeIndex.Set(timeRef.DestrouSpawnTimeIndex + 2);
                break;
            case GoalType.Cleaning:
                diff.DestroyCountIndex.Set(4);
                diff.DestrouSpawnTimeIndex.Set(timeRef.DestrouSpawnTimeIndex + 2);
                break;
        }

        return diff;
    }
    /// <summary>
    /// Creates the list when it is null and adds only the REF_BONUS keys it lacks, so values
    /// already present win. MapBonus is a value type (it is used as MapBonus?), so callers must use
    /// the returned copy.
    /// </summary>
    internal MapBonus CheckBonusKeys(MapBonus bonus)
    {
        if (bonus.list == null)
        {
            bonus.list = new Dictionary<string, MapBonusItem>();
        }
        foreach (var item in REF_BONUS)
        {
            if (!bonus.list.ContainsKey(item.Key))
            {
                bonus.list.Add(item.Key, item.Value);
            }
        }
        return bonus;
    }
    /// <summary>
    /// Passing no bonuses makes GenerateMap fill a default bonus set with every REF_BONUS key.
    /// </summary>
    internal Map GenerateMap(MapCreateParams IN) { return GenerateMap(IN, null); }
    /// <summary>
    /// addSize enlarges the grid and the playable area by that many cells in each dimension after
    /// the 16-cell clamp. Missions are still laid out from the clamped IN.Width and IN.Height.
    /// </summary>
    internal Map GenerateMap(MapCreateParams IN, MapBonus? bonuses, int addSize = 0)
    {
        Map SET = new Map();
        SET.UniqueID = "-1";
        // Goal arrays are copied with ToArray, so later changes to IN's goal collections do not
        // reach the map.
        var s = new MapParamsStruct
        {
            CurrentDifficult = (DifficultStruct)StaticField<GameManager>.get.TimeChallangeDifficults.First(d => d.DifficultTarget == IN.diffucult).Clone(),
            goal = IN.goal.ToArray(),
            goalValue = IN.goalValue.ToArray(),
        };
        // Supplied bonuses are used as given, without key filling; otherwise the default MapBonus
        // gets every REF_BONUS key.
        s.mapBonus = bonuses.HasValue ? bonuses.Value : CheckBonusKeys(s.mapBonus);
        // Only the first goal sets the counts, so IN.goal must hold at least one entry.
        s.CurrentDifficult = SetDefaultCounts(IN.goal[0], s.CurrentDifficult);

        // Integer average of the two sides picks how many extra dot types to enable; for example,
        // 11x12 averages to 11, which gives 2.
        var averageGrade = (IN.Width + IN.Height) / 2;

        int additions = 0;

        if (averageGrade > 12)
        {
            additions = 3;
        }
        else
        if (averageGrade > 10)
        {
            additions = 2;
        }
        else
        if (averageGrade > 8)
        {
            additions = 1;
        }

        if (additions != 0)
        {
            // Dot types with a chance above 0.001 count as already active.
            var dotTypeCount = s.CurrentDifficult.DotChance.Count(c => c > 0.001f);
            // The total is capped at one less than the number of reference types. For example, 8
            // references, 5 active and 3 additions give min(7, 8) = 7, so only 2 are added.
            var can_add = Math.Min(s.CurrentDifficult.DotTypes_Reference.Length-1, dotTypeCount + additions);
            additions = can_add - dotTypeCount;

            if (additions > 0)
            {
                for (int i = 0; i < additions; i++)
                {
                    // Each pass enables the first reference type with a chance below 0.01, at 1, 1
                    // - 1/n, and so on; with n = 2 the values are 1 and 0.5. Every value set is at
                    // least 1/n, so the next pass skips it.
                    var w = ArrayUtility.IndexOf(s.CurrentDifficult.DotTypes_Reference, D => D.RandomChance < 0.01f);
                    s.CurrentDifficult.DotTypes_Reference[w].RandomChance = 1f - (float)i / additions;
                }
            }
        }

       

        SET.MapParamsStruct = s;

        {
            // The assignments inside Max clamp IN.Width and IN.Height to 16 in place, so all later
            // code, including the mission passes, sees the clamped sizes. The grid is square with
            // the larger side.
            int size = Math.Max(IN.Width = Math.Min(16, IN.Width), IN.Height = Math.Min(16, IN.Height));
            SET.CellsWidth = SET.CellsHeight = Math.Min(16, size);
            SET.CellsWidth += addSize;
            SET.CellsHeight += addSize;
        }

        // Cells are indexed [x, y]; width and height are equal here, which the later loops that
        // bound y by CellsWidth rely on.
        SET.Cells = new MapCell[SET.CellsWidth, SET.CellsHeight];
        for (int y = 0; y < SET.CellsHeight; y++)
            for (int x = 0; x < SET.CellsWidth; x++)
                SET.Cells[x, y] = new MapCell();

        int cx = SET.CellsWidth / 2;
        int cy = SET.CellsHeight / 2;
        // The playable block is (side - 2 + addSize) cells, centred on (cx, cy). For example,
        // Width 10 and Height 8 give a 10x10 grid with cx = cy = 5. Rows run from -3 to 2 offset,
        // so 2..7, and columns from -4 to 3, so 1..8.
        int up = -(IN.Height - 2 + addSize) / 2;
        int down = Mathf.CeilToInt((float)(IN.Height - 2 + addSize) / 2);
        int left = -(IN.Width - 2 + addSize) / 2;
        int right = Mathf.CeilToInt((float)(IN.Width - 2 + addSize) / 2);

        for (int y = up; y < down; y++)
            for (int x = left; x < right; x++)
                SET.Cells[x + cx, y + cy].AllowDots = true;

        // Each row scans from the left for the first blocked cell whose right neighbour is
        // playable and calls Generate(3) on it. If the scan finds none, column 0 gets edge 3 set
        // and then disabled.
        for (int y = 0; y < SET.CellsHeight; y++)
        {
            int x;
            for (x = 0; x < SET.CellsWidth - 1; x++)
            {
                if (!SET.Cells[x, y].AllowDots && SET.Cells[x + 1, y].AllowDots)
                    break;
            }
            if (x < SET.CellsWidth - 1)
                SET.Cells[x, y].Generate(3);
            else
            {
                SET.Cells[0, y].Generate(3);
                SET.Cells[0, y].DisableGenerate(3);
            }

            // Mirror scan from the right uses edge 1, with the last column as the disabled
            // fallback.
            for (x = SET.CellsWidth - 1; x > 0; x--)
            {
                if (!SET.Cells[x, y].AllowDots && SET.Cells[x - 1, y].AllowDots)
                    break;
            }
            if (x > 0)
                SET.Cells[x, y].Generate(1);
            else
            {
                SET.Cells[SET.CellsWidth - 1, y].Generate(1);
                SET.Cells[SET.CellsWidth - 1, y].DisableGenerate(1);
            }
        }

        // Columns repeat the scan, from the top with edge 2 and from the bottom with edge 0.
        for (int x = 0; x < SET.CellsWidth; x++)
        {
            int y;
            for (y = 0; y < SET.CellsWidth - 1; y++)
            {
                if (!SET.Cells[x, y].AllowDots && SET.Cells[x, y + 1].AllowDots)
                    break;
            }
            if (y < SET.CellsHeight - 1)
                SET.Cells[x, y].Generate(2);
            else
            {
                SET.Cells[x, 0].Generate(2);
                SET.Cells[x, 0].DisableGenerate(2);
            }

            for (y = SET.CellsHeight - 1; y > 0; y--)
            {
                if (!SET.Cells[x, y].AllowDots && SET.Cells[x, y - 1].AllowDots)
                    break;
            }
            if (y > 0)
                SET.Cells[x, y].Generate(0);
            else
            {
                SET.Cells[x, SET.CellsHeight - 1].Generate(0);
                SET.Cells[x, SET.CellsHeight - 1].DisableGenerate(0);
            }
        }

        // Blocked cells get wall layer 0 sprites: the four grid corners get "W3". Other blocked
        // cells get "W2" when x or y lies in 2..side-3. Border cells within one step of a corner
        // on both axes, such as (0,1) or (1,1), get no sprite.
        GoalType gt = SET.MapParamsStruct.goal[0];
        for (int y = 0; y < SET.CellsHeight; y++)
        {
            for (int x = 0; x < SET.CellsWidth; x++)
            {
                if (!SET.Cells[x, y].AllowDots)
                {
                    if ((x == 0 && y == 0) || (x == 0 && y == SET.CellsWidth - 1) ||
                        (x == SET.CellsWidth - 1 && y == 0) || (x == SET.CellsWidth - 1 && y == SET.CellsWidth - 1))
                    {
                        SET.Cells[x, y].AddSprite(SET, x, y, 0, "W3");
                    }
                    else
                    if ((((x > 1) && (x < SET.CellsWidth - 2)) || (y > 1) && (y < SET.CellsWidth - 2)))
                    {
                        SET.Cells[x, y].AddSprite(SET, x, y, 0, "W2");
                    }
                }
                // A cell marked for this goal on a vertical edge (0 or 2) and a horizontal one (1
                // or 3) has edges 1 and 0 disabled with the true flag.
                if (SET.Cells[x, y].Generate(gt))
                {
                    if (SET.Cells[x, y].Generate(0, gt) || SET.Cells[x, y].Generate(2, gt))
                    {
                        if (SET.Cells[x, y].Generate(1, gt) || SET.Cells[x, y].Generate(3, gt))
                        {
                            SET.Cells[x, y].DisableGenerate(1, true);
                            SET.Cells[x, y].DisableGenerate(0, true);
                        }
                    }
                }
            }
        }

        GenerateTransfer(SET, IN.Width, IN.Height);
        GenerateCleaning(SET, IN.Width, IN.Height);
        GenerateDestroy(SET, IN.Width, IN.Height);

        // Falls back to the first skin when the requested skin is not available.
        if (!StaticField<MapDataManager>.get.SkinAwaliableAnyWay(IN.MapSkinName))
            SET.Skin = StaticField<MapDataManager>.get.GetSkin(0).NameSkin;
        else
            SET.Skin = StaticField<MapDataManager>.get.GetSkin(IN.MapSkinName).NameSkin;

        return SET;
    }
    /// <summary>
    /// Clear* reset one mission layer so a Generate* pass can rebuild it from scratch.
    /// </summary>
    internal void ClearTransfer(Map map)
    {
        for (int y = 0; y < map.Cells.GetLength(1); y++)
        {
            for (int x = 0; x < map.Cells.GetLength(0); x++)
            {
                map.Cells[x, y].MissionTransferPullHave = false;
                map.Cells[x, y].MissionTransferObjectHave = false;
            }
        }
    }
    internal void ClearDestroy(Map map)
    {
        for (int y = 0; y < map.Cells.GetLength(1); y++)
        {
            for (int x = 0; x < map.Cells.GetLength(0); x++)
            {
                map.Cells[x, y].MissionDestroyCount = 0;
            }
        }
    }
    internal void ClearCleaning(Map map)
    {
        for (int y = 0; y < map.Cells.GetLength(1); y++)
        {
            for (int x = 0; x < map.Cells.GetLength(0); x++)
            {
                map.Cells[x, y].MissionaCleaningCount = 0;
            }
        }
    }

    /// <summary>
    /// dx is taken from height and dy from width; on square inputs both are 0. For example, width
    /// 10 and height 8 give dx 0 and dy 1.
    /// </summary>
    internal void GenerateTransfer(Map map, int width, int height)
    {
        int size = Math.Min(width, height);
        int dx = (height - size) / 2;
        int dy = (width - size) / 2;

        // Transfer objects go in every second column from 2 to width/2, mirrored at width - x - 1,
        // in the lowest playable cell found scanning upward. For example, width 10 uses columns 2,
        // 4, 7 and 5.
        for (int x = 2; x <= width / 2; x += 2)
        {
            int y;
            for (y = height - 1 + dy; y >= 0; y--)
                if (map.Cells[x + dx, y].AllowDots)
                    break;

            if (y < 0)
                continue;

            if (map.Cells[x + dx, y].AllowDots) map.Cells[x + dx, y].MissionTransferObjectHave = true;
            if (map.Cells[width - x - 1 + dx, y].AllowDots) map.Cells[width - x - 1 + dx, y].MissionTransferObjectHave = true;
        }

        // Pull points go every third column from min(3, width/2). Each lands on the first blocked
        // cell directly above a playable one, facing direction 0, in the column and its mirror.
        for (int x = Math.Min(3, width / 2); x <= (width / 2); x += 3)
        {
            int y;
            for (y = dy; y < height - 2 + dy; y++)
                if (!map.Cells[x + dx, y].AllowDots && map.Cells[x + dx, y + 1].AllowDots)
                    break;

            // A column with no such cell gets no pull point.
            if (y >= height - 2 + dy)
                continue;

            map.Cells[x + dx, y].MissionTransferPullHave = true;
            map.Cells[x + dx, y].MissionTransferPullDirection = 0;
            map.Cells[width - x - 1 + dx, y].MissionTransferPullHave = true;
            map.Cells[width - x - 1 + dx, y].MissionTransferPullDirection = 0;
        }
    }
    /// <summary>
    /// Pits sit on a 4-cell lattice from 2 to half the size and are mirrored into all four
    /// quadrants. Cells on row or column 2 get count 2 and the rest get 3. For example, 12x12 gives
    /// (2,2), (2,6) and (6,2) at 2, (6,6) at 3, and mirrors at 9 and 5.
    /// </summary>
    internal void GenerateDestroy(Map map, int width, int height)
    {
        int size = Math.Min(width, height);
        int dx = (height - size) / 2;
        int dy = (width - size) / 2;
        float[] dotChance = map.MapParamsStruct.CurrentDifficult.DotChance;

        for (int x = 2; x <= width / 2; x += 4)
            for (int y = 2; y <= height / 2; y += 4)
            {
                int count = x == y && x == 1 ? 2 :
                    x == 2 || y == 2 ? 2 :
                    3;
                PitDestroy(map, x + dx, y + dy, count, dotChance);
                PitDestroy(map, x + dx, height - 1 - y + dy, count, dotChance);
                PitDestroy(map, width - x - 1 + dx, y + dy, count, dotChance);
                PitDestroy(map, width - x - 1 + dx, height - 1 - y + dy, count, dotChance);
            }
    }
    /// <summary>
    /// Blocked cells are skipped; the dot type is drawn from dotChance through MyRandom.NextInt, so
    /// regenerating can give different types.
    /// </summary>
    private void PitDestroy(Map map, int x, int y, int count, float[] dotChance)
    {
        if (!map.Cells[x, y].AllowDots)
            return;

        map.Cells[x, y].MissionDestroyCount = count;
        map.Cells[x, y].MissionDestroyType = MyRandom.NextInt(dotChance);
    }
    /// <summary>
    /// Same quadrant mirroring as destroy on a 3-cell lattice, with count 1 on row or column 2 and
    /// 2 elsewhere. For example, 12x12 gives (5,5) count 2.
    /// </summary>
    internal void GenerateCleaning(Map map, int width, int height)
    {
        int size = Math.Min(width, height);
        int dx = (height - size) / 2;
        int dy = (width - size) / 2;

        for (int x = 2; x <= width / 2; x += 3)
            for (int y = 2; y <= height / 2; y += 3)
            {
                int count = x == y && x == 2 ? 1 :
                    x == 2 || y == 2 ? 1 :
                    2;
                if (map.Cells[x + dx, y + dy].AllowDots)
                    map.Cells[x + dx, y + dy].MissionaCleaningCount = count;
                if (map.Cells[x + dx, height - 1 - y + dy].AllowDots)
                    map.Cells[x + dx, height - 1 - y + dy].MissionaCleaningCount = count;
                if (map.Cells[width - x - 1 + dx, y + dy].AllowDots)
                    map.Cells[width - x - 1 + dx, y + dy].MissionaCleaningCount = count;
                if (map.Cells[width - x - 1 + dx, height - 1 - y + dy].AllowDots)
                    map.Cells[width - x - 1 + dx, height - 1 - y + dy].MissionaCleaningCount = count;
            }
    }

    /// <summary>
    /// Rebuilds only the cleaning layer on a same-ID clone and compares it with Map.Equals; true
    /// means the map's layer matches what the generator would produce.
    /// </summary>
    internal bool EDIT_ISSTANDART_Cleaning(Map map, int width, int height)
    {
        Map cc = map.CloneWithSameID();
        {
            ClearCleaning(cc);
            GenerateCleaning(cc, width, height);
        }
        if (map.Equals(cc))
            return true;
        return false;
    }
    /// <summary>
    /// Destroy types are random, so a match also depends on the types Map.Equals compares and those
    /// rolled.
    /// </summary>
    internal bool EDIT_ISSTANDART_Destroy(Map map, int width, int height)
    {
        Map cc = map.CloneWithSameID();
        {
            ClearDestroy(cc);
            GenerateDestroy(cc, width, height);
        }
        if (map.Equals(cc))
            return true;
        return false;
    }
    internal bool EDIT_ISSTANDART_BasketBall(Map map, int width, int height)
    {
        Map cc = map.CloneWithSameID();
        {
            ClearTransfer(cc);
            GenerateTransfer(cc, width, height);
        }
        if (map.Equals(cc))
            return true;
        return false;
    }


    /// <summary>
    /// Every goal must pass; an empty goal array yields true.
    /// </summary>
    internal bool AWALIABLEGOAL(Map map)
    {
        for (int i = 0; i < map.MapParamsStruct.goal.Length; i++)
        {
            if (!GoalAvailable(map, map.MapParamsStruct.goal[i]))
                return false;
        }
        return true;
    }
    /// <summary>
    /// Supply needs at least one transfer object and one pull point. Destroy and Cleaning need a
    /// nonzero count somewhere. Score and Time always pass, and any other value throws.
    /// </summary>
    private bool GoalAvailable(Map map, GoalType goal)
    {
        switch (goal)
        {
            case GoalType.Supply:
                bool isSet = false;
                for (int y = 0; y < map.CellsHeight && !isSet; y++)
                {
                    for (int x = 0; x < map.CellsWidth && !isSet; x++)
                        isSet = map.Cells[x, y].MissionTransferObjectHave;
                }
                bool isPul = false;
                for (int y = 0; y < map.CellsHeight && !isPul; y++)
                {
                    for (int x = 0; x < map.CellsWidth && !isPul; x++)
                        isPul = map.Cells[x, y].MissionTransferPullHave;
                }
                if (isPul && isSet) return true;
                else return false;
            case GoalType.Destroy:
                for (int y = 0; y < map.CellsHeight; y++)
                {
                    for (int x = 0; x < map.CellsWidth; x++)
                    {
                        if (map.Cells[x, y].MissionDestroyCount != 0)
                            return true;
                    }
                }
                break;
            case GoalType.Cleaning:
                for (int y = 0; y < map.CellsHeight; y++)
                {
                    for (int x = 0; x < map.CellsWidth; x++)
                    {
                        if (map.Cells[x, y].MissionaCleaningCount != 0)
                            return true;
                    }
                }
                break;
            case GoalType.Score:
                return true;
            case GoalType.Time:
                return true;
            default:
                throw new ArgumentOutOfRangeException();
        }
        return false;
    }
}
}
