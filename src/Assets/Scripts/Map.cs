/*
 * Stores a level map as a grid of MapCell objects, together with the map's identity, screenshot,
 * goal parameters, bonus values and best-result records, and supports copying and comparing it.
 * Each cell's sprites refer to skin sprite names by byte IDs that index a table on the Map.
 * SkinSpriteNameToID is the reverse lookup for that table; it is not serialized and is rebuilt by
 * OnDes. RebuildIndexes compacts the table and renumbers every sprite, so it changes IDs across
 * the whole map. MapCell packs generator, mission and border flags into bytes, and keeps three
 * layers of neighbour-connection bits in step with adjacent cells through RecalcDirs and
 * ClearDirs.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The Clone methods throughout deep-copy the arrays, the dictionary and the cell grid. Clone also
/// gives the copy a fresh identity, while CloneWithSameID keeps the original's identity.
/// </summary>
[Serializable]
class Map : ICloneable, IEquatable<Map>
{
    [SerializeField] internal MapEditorData editorData;
    [SerializeField] internal string Lock;
    [SerializeField] internal bool StaticMap;
    [SerializeField] internal string UniqueID;
    [SerializeField] internal string DysplayName;
    [SerializeField] internal string loadFileUniqueName;
    /// <summary>
    /// Holds JPG bytes written by SetScreenShot. The sprite is decoded from them lazily and is not
    /// serialized itself.
    /// </summary>
    [SerializeField] internal byte[] m_screenBytes;
    [NonSerialized]
    Sprite _ScreenShot;
    [SerializeField] internal string Skin;
    [SerializeField] internal int MapRotation;
    [SerializeField]
    internal int CellsWidth;
    [SerializeField]
    internal int CellsHeight;
    [SerializeField]
    internal MapCell[,] Cells;
    /// <summary>
    /// A stored zero means no value was set. WaterSpeed then reports its default instead.
    /// </summary>
    [SerializeField] public float _WaterSpeed;
    [SerializeField]
    internal string[] IDToSkinSpriteName = new string[0];
    /// <summary>
    /// Maps each name back to its index in IDToSkinSpriteName. It must be rebuilt whenever that
    /// array is replaced.
    /// </summary>
    [NonSerialized] internal Dictionary<string, byte> SkinSpriteNameToID = new Dictionary<string, byte>();
    public override string ToString()
    {
        return DysplayName;
    }
    /// <summary>
    /// The cached sprite is cleared first so that the getter decodes the new bytes rather than
    /// returning the old image. Reading the property then fills the cache again.
    /// </summary>
    internal void SetScreenShot(Texture2D tex)
    {
        m_screenBytes = tex.EncodeToJPG(StaticField<MapDataManager>.get.JpgQual);
        _ScreenShot = null;
        _ScreenShot = ScreenShotSprite;
    }
    /// <summary>
    /// On the first read after the cache is cleared, this decodes m_screenBytes into a texture
    /// sized by LoadImage, starting from a 2x2 placeholder. The sprite it creates pivots at its
    /// centre (0.5, 0.5). If there are no bytes or decoding fails, the skin's tile image is
    /// returned without being cached, so the next read tries to decode again.
    /// </summary>
    internal Sprite ScreenShotSprite
    {
        get
        {
            if (_ScreenShot == null)
            {
                if (m_screenBytes != null && m_screenBytes.Length != 0)
                {
                    try {
                        Texture2D tex = new Texture2D(2, 2, TextureFormat.ARGB32, false);

                        tex.LoadImage(m_screenBytes);
                        tex.Apply();
                        _ScreenShot = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), Vector2.one / 2);
                    }
                    catch
                    {
                        _ScreenShot = null;
                    }
                }
                if (_ScreenShot == null)
                {
                    int skIndex = StaticField<MapDataManager>.get.GetSkinIndex(Skin);
                    return StaticField<MapDataManager>.get.GetSkinTileImages()[skIndex];
                }
            }
            return _ScreenShot;
        }
    }

    /// <summary>
    /// Initialised through the bool constructor so that its arrays start out empty rather than
    /// null.
    /// </summary>
    [SerializeField] private MapWinStruct _MapWinData = new MapWinStruct(true);
    /// <summary>
    /// Returns the struct by value. Callers that change its arrays must assign the struct back
    /// through the setter for the change to stay in the map.
    /// </summary>
    internal MapWinStruct MapWinData
    {
        get{return _MapWinData;}
        set{_MapWinData = value;}
    }
    [SerializeField]
    internal MapParamsStruct MapParamsStruct { get; set; }
    [SerializeField] internal string addParams;
    /// <summary>
    /// Drops sprite names that no cell uses and renumbers the remaining ones in ascending order of
    /// their old IDs. For example, with the table [a, b, c, d] and cells using only IDs 3 and 1,
    /// the new table is [b, d], old ID 1 becomes 0 and old ID 3 becomes 1. A map with no sprites
    /// ends up with an empty table.
    /// </summary>
    public void RebuildIndexes()
    {
        SortedDictionary<byte, string> temp = new SortedDictionary<byte, string>();
        for (int y = 0; y < CellsHeight; y++)
        {
            for (int x = 0; x < CellsWidth; x++)
            {
                // Each old ID must be a valid index into the current table, or the lookup below
                // throws.
                foreach (MapSprite s in Cells[x, y].SP)
                {
                    if (!temp.ContainsKey(s.ApproxyID))
                    {
                        temp.Add(s.ApproxyID, IDToSkinSpriteName[s.ApproxyID]);
                    }
                }
            }
        }
        Dictionary<byte, byte> newIDs = new Dictionary<byte, byte>();
        byte curr = 0;
        IDToSkinSpriteName = new string[temp.Count];
        foreach (KeyValuePair<byte, string> s in temp)
        {
            newIDs.Add(s.Key, curr);
            IDToSkinSpriteName[curr++] = s.Value;
        }
        for (int y = 0; y < CellsHeight; y++)
        {
            for (int x = 0; x < CellsWidth; x++)
            {
                foreach (MapSprite s in Cells[x, y].SP)
                {
                    s.ApproxyID = newIDs[s.ApproxyID];
                }
            }
        }
        // Rebuilds the name-to-ID dictionary from the new table. Without this step,
        // MapCell.AddSprite would look up names against the IDs from before the renumbering.
        OnDes(default);
    }
    /// <summary>
    /// A stored value of 0 reads back as 0.075. Setting 0 therefore restores the default rather
    /// than stopping the water.
    /// </summary>
    public float WaterSpeed
    {
        get
        {
            if (_WaterSpeed == 0)
            {
                return 0.075f;
            }
            return _WaterSpeed;
        }
        set
        {
            _WaterSpeed = value;
        }
    }
    /// <summary>
    /// Runs after runtime serialization has deserialized the object, and is also called directly by
    /// RebuildIndexes. Dictionary.Add throws if the table holds the same name twice.
    /// </summary>
    [System.Runtime.Serialization.OnDeserialized]
    void OnDes(System.Runtime.Serialization.StreamingContext o)
    {
        SkinSpriteNameToID = new Dictionary<string, byte>();
        for (int i = 0; i < IDToSkinSpriteName.Length; i++)
        {
            SkinSpriteNameToID.Add(IDToSkinSpriteName[i], (byte)i);
        }
    }
    /// <summary>
    /// Compares the scalar fields first and returns early on any mismatch. This step also
    /// guarantees that the name tables have equal length before they are compared element by
    /// element. The cells are then compared by position. MapWinData, MapRotation, addParams and the
    /// screenshot bytes take no part in the result.
    /// </summary>
    public bool Equals(Map map)
    {
        bool b = MapParamsStruct.Equals(map.MapParamsStruct);
        b = b && (loadFileUniqueName == map.loadFileUniqueName);
        b = b && (DysplayName == map.DysplayName);
        b = b && (UniqueID == map.UniqueID);
        b = b && (Lock == map.Lock);
        b = b && (Skin == map.Skin);
        // Two maps match here when both lack editor data, or when both have it and it compares
        // equal.
        b = b && ((map.editorData == null && editorData == null)
            || ((map.editorData != null) && map.editorData.Equals(editorData)));
        // Compares through the property, so a stored 0 and a stored 0.075 count as equal.
        b = b && (WaterSpeed == map.WaterSpeed);
        b = b && (CellsWidth == map.CellsWidth);
        b = b && (StaticMap == map.StaticMap);
        b = b && (CellsHeight == map.CellsHeight);
        b = b && (IDToSkinSpriteName.Length == map.IDToSkinSpriteName.Length);
        if (!b)
        {
            return false;
        }
        for (int i = 0; i < IDToSkinSpriteName.Length; i++)
        {
            b = b && (IDToSkinSpriteName[i] == map.IDToSkinSpriteName[i]);
        }
        for (int y = 0, ys = Cells.GetLength(1); y < ys; y++)
        {
            for (int x = 0, xs = Cells.GetLength(0); x < xs; x++)
            {
                b = b && Cells[x, y].Equals(map.Cells[x, y]);
            }
        }
        return b;
    }
    /// <summary>
    /// MemberwiseClone shares every reference field. Each reference field is then replaced with a
    /// copy, so that editing the clone's cells, tables or parameters leaves this map untouched.
    /// </summary>
    public object Clone()
    {
        Map map = (Map)MemberwiseClone();
        map._MapWinData = (MapWinStruct)_MapWinData.Clone();
        map.IDToSkinSpriteName = (string[])IDToSkinSpriteName.Clone();
        map.MapParamsStruct = (MapParamsStruct) map.MapParamsStruct.Clone();
        map.SkinSpriteNameToID = new Dictionary<string, byte>();
        if (editorData != null)
        {
            // Copied only when present. Otherwise the clone keeps the null it received from
            // MemberwiseClone.
            map.editorData = editorData.Clone(CellsWidth);
        }
        foreach (KeyValuePair<string, byte> kvp in SkinSpriteNameToID)
        {
            map.SkinSpriteNameToID.Add(kvp.Key, kvp.Value);
        }
        map.Cells = new MapCell[Cells.GetLength(0), Cells.GetLength(1)];
        for (int y = 0; y < Cells.GetLength(1); y++)
        {
            for (int x = 0; x < Cells.GetLength(0); x++)
            {
                map.Cells[x, y] = (MapCell)Cells[x, y].Clone();
            }
        }
        if (m_screenBytes == null)
        {
            map.m_screenBytes = null;
        }
        else
        {
            // ToArray creates a separate byte array, so the two maps never share screenshot bytes.
            map.m_screenBytes = System.Linq.Enumerable.ToArray(m_screenBytes);
        }
        // An ID of "-1" is kept as it is. Any other ID is replaced with a new one from
        // MapDataManager.
        map.UniqueID = (UniqueID == "-1") ? "-1" : StaticField<MapDataManager>.get.GetUniqueID();
        // Cleared so that the copy is not linked to the file this map was loaded from.
        map.loadFileUniqueName = null;
        return map;
    }

    /// <summary>
    /// Makes the same deep copy but restores the file name, unique ID and display name. Since
    /// Equals compares these fields, the result can compare equal to the original.
    /// </summary>
    public Map CloneWithSameID()
    {
        Map map = (Map)Clone();

        map.loadFileUniqueName = loadFileUniqueName;
        map.UniqueID = UniqueID;
        map.DysplayName = DysplayName;

        return map;
    }
}
/// <summary>
/// Stores best results for a single goal type. winKeys holds goal values, and winSegments holds the
/// record for each value at the same index.
/// </summary>
[Serializable]
struct MapWinStruct : ICloneable
{
    [SerializeField] GoalType assignGoal;
    [SerializeField] int[] winKeys;
    [SerializeField] MapWinSegment[] winSegments;
    /// <summary>
    /// The bool argument only selects this constructor. The struct starts with the Score goal and
    /// empty arrays.
    /// </summary>
    internal MapWinStruct(bool init)
    {
        assignGoal = GoalType.Score;
        winKeys = new int[0];
        winSegments = new MapWinSegment[0];
    }
    /// <summary>
    /// Returns a blank segment (empty name, values of -1) when the stored goal type differs or the
    /// goal value has no record yet.
    /// </summary>
    internal MapWinSegment GetWinSegment(GoalType goalType, int GoalValue)
    {
        if (assignGoal != goalType)
        {
            return new MapWinSegment(true);
        }
        int index = Array.IndexOf(winKeys, GoalValue);
        if (index == -1)
        {
            return new MapWinSegment(true);
        }
        return winSegments[index];
    }
    /// <summary>
    /// Switching to a different goal type discards all existing records. A value that has no record
    /// yet is stored and returns true. Otherwise the new and the stored segments are ranked, and
    /// the method returns true only when the new one wins outright.
    /// </summary>
    internal bool SetWinSegment(GoalType goalType, int GoalValue, MapWinSegment seg)
    {
        if (assignGoal != goalType)
        {
            winKeys = new int[0];
            winSegments = new MapWinSegment[0];
        }
        assignGoal = goalType;
        int index = Array.IndexOf(winKeys, GoalValue);
        if (index == -1)
        {
            ArrayUtility.Add(ref winKeys, GoalValue);
            ArrayUtility.Add(ref winSegments, seg);
            return true;
        }
        // The ranking uses the first goal of the map in the first current game, not the goalType
        // argument.
        GoalType goal = StaticField<GameManager>.get.currentGame[0].map.MapParamsStruct.goal[0];
        MapWinSegment[] segments = new MapWinSegment[] { seg, winSegments[index] };
        // Builds a two-element array with the new segment first and the stored one second. Each
        // segment's values are wrapped through GoalManager's REC_1V and REC_2V objects, whose
        // value and LowerBest flag drive the ordering below.
        var results = segments.Select(segment => new { segment, result = new { name = segment.PlayerName, FirstValue = StaticField<GoalManager>.get.REC_1V(null, goal).m_setvalue((int)segment.BestValue), SecondValue = StaticField<GoalManager>.get.REC_2V(null, goal).m_setvalue((int)segment.SecondValue) } }).Select(a => a.result).ToArray();
        // Sorts in descending order unless lower is better, with the second value breaking ties.
        // For example, with higher being better, a new 120 against a stored 100 puts the new
        // record first.
        var ranked = results.OrderByWithDirection(arg1 => arg1.FirstValue.value, !results.First().FirstValue.LowerBest)
            .ThenByWithDirection(arg1 => arg1.SecondValue.value, !results.First().SecondValue.LowerBest).ToArray();
        var best = ranked.First();
        // If both entries share the best first and second values, the result counts as a tie. The
        // method then returns false and leaves the stored record unchanged.
        int bestCount = ranked.Count(l => (l.FirstValue.value == best.FirstValue.value) && (l.SecondValue.value == best.SecondValue.value));
        if (bestCount>1)
        {
            return false;
        }
        // Overwrites the stored record with the winner, which may be the stored record itself.
        winSegments[index].PlayerName = best.name;
        winSegments[index].BestValue.Set(best.FirstValue.value);
        winSegments[index].SecondValue.Set(best.SecondValue.value);
        // Anonymous types are classes, so == compares references here. The result is true only
        // when the new segment's entry ranked first.
        return best == results[0];
    }

    /// <summary>
    /// Copies both arrays so that the clone can add keys or change segments without touching the
    /// original.
    /// </summary>
    public object Clone()
    {
        MapWinStruct mapWin = (MapWinStruct)MemberwiseClone();
        mapWin.winKeys = (int[])winKeys.Clone();
        mapWin.winSegments = (MapWinSegment[])winSegments.Clone();
        return mapWin;
    }
}
[Serializable]
struct MapWinSegment
{
    [SerializeField] internal string PlayerName;
    [SerializeField] internal Protection.intCS BestValue;
    [SerializeField] internal Protection.intCS SecondValue;
    /// <summary>
    /// A value of -1 in both fields marks a segment with no result recorded.
    /// </summary>
    internal MapWinSegment(bool init)
    {
        PlayerName = string.Empty;
        BestValue = new Protection.intCS(-1);
        SecondValue = new Protection.intCS(-1);
    }

}
[Serializable]
internal struct MapParamsStruct : IEquatable<MapParamsStruct>, ICloneable
{
    [SerializeField] internal GoalType[] goal;
    [SerializeField] internal int[] goalValue;
    [SerializeField] internal GoalBack? goalBack;
    [SerializeField] internal Protection.intCS goalBackValue;
    [SerializeField] internal DifficultStruct CurrentDifficult;
    [SerializeField] internal MapBonus mapBonus;
    /// <summary>
    /// Compares goal types element by element, but only after checking that both arrays have the
    /// same length. Goal values are compared with SequenceEqual, followed by difficulty, bonuses
    /// and the go-back settings.
    /// </summary>
    public bool Equals(MapParamsStruct other)
    {
        bool b = goal.Length == other.goal.Length;
        if (!b)
        {
            return false;
        }
        for (int i = 0; i < goal.Length; i++)
        {
            b = b && goal[i].Equals(other.goal[i]);
        }
        b = b && goalValue.SequenceEqual(other.goalValue);
        b = b && CurrentDifficult.Equals(other.CurrentDifficult);
        b = b && mapBonus.Equals(other.mapBonus);
        b = b && goalBackValue.Equals(other.goalBackValue);
        b = b && goalBack.Equals(other.goalBack);
        return b;
    }

    /// <summary>
    /// Copies the arrays, the bonus dictionary and the difficulty. The remaining fields come from
    /// MemberwiseClone.
    /// </summary>
    public object Clone()
    {
        MapParamsStruct par = (MapParamsStruct)MemberwiseClone();
        par.goal = (GoalType[])goal.Clone();
        par.goalValue = (int[])goalValue.Clone();
        par.mapBonus = (MapBonus)mapBonus.Clone();
        par.CurrentDifficult = (DifficultStruct)CurrentDifficult.Clone();
        return par;
    }
    /// <summary>
    /// Returns null when the map has no bonus with this ID. Otherwise it returns a copy of the
    /// stored item.
    /// </summary>
    public MapBonusItem? GetBonus(string uniqueID)
    {
        return mapBonus.list.ContainsKey(uniqueID) ? (MapBonusItem?) mapBonus.list[uniqueID] : null;
    }
}

[Serializable]
struct MapBonus : IEquatable<MapBonus>, ICloneable
{
    [SerializeField]
    internal Dictionary<string, MapBonusItem> list;

    /// <summary>
    /// The parameterless struct constructor leaves list null. This constructor is needed to get a
    /// usable dictionary.
    /// </summary>
    internal MapBonus(bool init)
    {
        list = new Dictionary<string, MapBonusItem>();
    }
    /// <summary>
    /// MapBonusItem is a struct, so the item is read, changed and written back. The indexer throws
    /// when the key is missing.
    /// </summary>
    internal void SetInt(string key, int value)
    {
        MapBonusItem item = list[key];
        item.CurrentValue = value;
        list[key] = item;
    }

    /// <summary>
    /// With equal counts, finding every key of this list in the other one means the key sets are
    /// identical. Only then do the items' values decide the result.
    /// </summary>
    public bool Equals(MapBonus other)
    {
        bool b = list.Count == other.list.Count;
        foreach (KeyValuePair<string, MapBonusItem> keyvalue in list)
        {
            if (!other.list.ContainsKey(keyvalue.Key))
            {
                b = false;
                break;
            }
            b = b && keyvalue.Value.Equals(other.list[keyvalue.Key]);
        }
        return b;
    }



    internal MapBonus CloneBonus()
    {
        return (MapBonus)Clone();
    }

    public object Clone()
    {
        MapBonus res;
        // A default MapBonus has a null list, so a new dictionary is created before the items are
        // copied. The items are structs and are copied by value.
        res = new MapBonus();
        res.list = new Dictionary<string, MapBonusItem>();
        foreach (KeyValuePair<string, MapBonusItem> keyvalue in list)
        {
            res.list.Add(keyvalue.Key, keyvalue.Value);
        }
        return res;
    }
}

[Serializable]
struct MapBonusItem : IEquatable<MapBonusItem>, ICloneable
{
    [SerializeField] internal int CurrentValue;

    /// <summary>
    /// Equality depends only on CurrentValue.
    /// </summary>
    public bool Equals(MapBonusItem other)
    {
        return other.CurrentValue == CurrentValue;
    }

    public object Clone()
    {
        return MemberwiseClone();
    }
}

/// <summary>
/// Every call to GetArgs returns the same static instance with its fields overwritten. A handler
/// that keeps the object will see the values of the next call.
/// </summary>
class DotEvent:EventArgs
{
    internal BlastArgs blastArgs;
    internal Dot dot;
    internal static DotEvent GetArgs(Dot dot, BlastArgs blastArgs)
    {
        args.blastArgs = blastArgs;
        args.dot = dot;
        return args;
    }
    static DotEvent args = new DotEvent();
}
/// <summary>
/// SQ holds the generate bits for directions 0 to 3 (bits 0-3), AllowDots (bit 4), the disable bits
/// (bit 5 for directions 0 and 2, bit 6 for directions 1 and 3) and MapBorderNear (bit 7). SQ2 and
/// SQ3 pack the mission fields. D, D1 and D2 hold CellDir bits for layers 0, 1 and 2.
/// </summary>
[Serializable]
class MapCell : ICloneable
{
    [SerializeField] byte SQ;
    [SerializeField] byte SQ2;
    [SerializeField] byte SQ3;
    [SerializeField] byte D; // Dirs/Flows
    [SerializeField] byte D1;
    [SerializeField] byte D2;
    [NonSerialized] static Dictionary<CellDir, int> DirIndex;
    [NonSerialized] static Dictionary<CellDir, VectorI> DirToVectorI;
    [NonSerialized] internal static CellDir[] Dirs4;
    [NonSerialized] static CellDir[] Dirs8;
    [SerializeField]
    internal MapSprite[] SP = new MapSprite[0];
    /// <summary>
    /// Not serialized, so every deserialized or freshly created cell starts at -1.
    /// </summary>
    [NonSerialized] internal int Forces = -1;
    /// <summary>
    /// Dirs8 runs clockwise starting from Up, so adding 4 modulo 8 gives the opposite direction.
    /// For example, UpRight at index 1 maps to index 5, DownLeft.
    /// </summary>
    private CellDir InverseDir(CellDir dir)
    {
        return Dirs8[(DirIndex[dir] + 4) % 8];
    }

    internal bool MapBorderNear
    {
        get
        {
            return (SQ & 0x80) != 0;
        }
        set
        {
            if (value)
            {
                SQ |= 0x80;
            }
            else
            {
                SQ = (byte)(SQ & ~0x80);
            }
        }
    }
    /// <summary>
    /// The CellDir value is used directly as a bit mask on the layer's byte. A layer outside 0 to 2
    /// reads 0 and writes nothing, so the call has no effect.
    /// </summary>
    internal void SetDir(CellDir dir, bool value, int layer)
    {
        byte dirs = 0;
        switch (layer)
        {
            case 0:
                dirs = D;
                break;
            case 1:
                dirs = D1;
                break;
            case 2:
                dirs = D2;
                break;
        }
        if (value)
        {
            dirs |= (byte)dir;
        }
        else
        {
            dirs &= (byte)~((int)dir);
        }
        switch (layer)
        {
            case 0:
                D = dirs;
                break;
            case 1:
                D1 = dirs;
                break;
            case 2:
                D2 = dirs;
                break;
        }
    }
    /// <summary>
    /// Returns 0 for any layer other than 0, 1 or 2.
    /// </summary>
    internal byte GetDirs(int layer)
    {
        switch (layer)
        {
            case 0:
                return D;
            case 1:
                return D1;
            case 2:
                return D2;
        }
        return 0;
    }

    internal bool AllowDots
    {
        get
        {
            return (SQ & 0x10) != 0;
        }
        set
        {
            if (value)
            {
                SQ |= 0x10;
            }
            else
            {
                SQ = (byte)(SQ & ~0x10);
            }
        }
    }
    /// <summary>
    /// True when any mission field is set. The destroy type alone does not count.
    /// </summary>
    internal bool HaveMission
    {
        get
        {
            return MissionTransferPullHave || MissionDestroyCount != 0 || MissionaCleaningCount != 0 || MissionTransferObjectHave;
        }
    }
    internal int MissionDestroyType
    {
        get
        {
            return SQ2 & 0xF;
        }
        set
        {
            // Keeps only 4 bits (0 to 15), so a value of 17 is stored as 1.
            SQ2 = (byte)((SQ2 & ~0xF) | (value & 0xF));
        }
    }
    internal int MissionDestroyCount
    {
        get
        {
            return (SQ2 & 48) >> 4;
        }
        set
        {
            // Keeps only 2 bits in bits 4-5, so a count above 3 wraps around. For example, 5 is
            // stored as 1.
            SQ2 = (byte)((SQ2 & ~48) | ((value & 3) << 4));
        }
    }
    [NonSerialized] internal int _MissionDestroyCountGAME;
    /// <summary>
    /// A runtime counter that is not serialized. When it reaches 0, the stored destroy count is
    /// cleared as well, which removes that part from HaveMission.
    /// </summary>
    internal int MissionDestroyCountGAME
    {
        get{return _MissionDestroyCountGAME;}
        set
        {
            _MissionDestroyCountGAME = value;
            if (value == 0)
            {
                MissionDestroyCount = 0;
            }
        }
    }
    /// <summary>
    /// Uses the low 4 bits of SQ3, giving a range of 0 to 15.
    /// </summary>
    internal int MissionaCleaningCount
    {
        get
        {
            return (SQ3 & 0xF);
        }
        set
        {
            SQ3 = (byte)((SQ3 & ~0xF) | (value & 0xF));
        }
    }
    internal bool MissionTransferObjectHave
    {
        get
        {
            return (SQ3 & 32) != 0;
        }
        set
        {
            int i = value ? 1 : 0;
            SQ3 = (byte)((SQ3 & ~32) | (i << 5));
        }
    }
    internal bool MissionTransferPullHave
    {
        get
        {
            return (SQ3 & 16) != 0;
        }
        set
        {
            int i = value ? 1 : 0;
            SQ3 = (byte)((SQ3 & ~16) | (i << 4));
        }
    }
    internal int MissionTransferPullDirection
    {
        get
        {
            return ((SQ3 & 0xC0) >> 6);
        }
        set
        {
            // Stored in the top 2 bits of SQ3, so only values 0 to 3 survive.
            SQ3 = (byte)((SQ3 & ~0xC0) | ((value & 3) << 6));
        }
    }
    /// <summary>
    /// A cell that allows dots never generates. When there is a pull mission, each direction goes
    /// through the full check with the goal. Otherwise any direction bit whose shared disable bit
    /// is clear is enough. For example, SQ = 0x02 (direction 1 only) returns true, while SQ = 0x42
    /// returns false because bit 6 disables directions 1 and 3.
    /// </summary>
    internal bool Generate(GoalType goal)
    {
        if (AllowDots)
        {
            return false;
        }
        if (MissionTransferPullHave)
        {
            for (int i = 0; i < 4; i++)
            {
                if (Generate(i, goal))
                {
                    return true;
                }
            }
        }
        else
        {
            for (int i = 0; i < 4; i++)
            {
                if ((SQ & (1 << i)) != 0 && (SQ & (32 << (i % 2))) == 0)
                {
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// For a Supply goal with a pull mission, the direction must mirror the pull direction. For
    /// example, direction 1 requires pull direction 2.
    /// </summary>
    internal bool Generate(int direction, GoalType goal)
    {
        return ((SQ & (1 << direction)) != 0) &&
            !AllowDots &&
            !DisableGenerate(direction) &&
            ((goal != GoalType.Supply) || !MissionTransferPullHave || (MissionTransferPullDirection == (3-direction))
                );
    }
    /// <summary>
    /// True when any of the four generate bits is set, ignoring the disable bits and AllowDots.
    /// </summary>
    internal bool EDITRO_Generate()
    {
        return ((SQ & 0xF) != 0);
    }
    internal bool GenerateIncludeDisable(int direction)
    {
        return ((SQ & (1 << direction)) != 0);
    }
    internal void Generate(int direction) { Generate(direction, true); }
    /// <summary>
    /// Directions d and (d + 2) % 4 share a disable bit because they have the same parity. That bit
    /// is cleared only once neither of the two directions generates any more.
    /// </summary>
    internal void Generate(int direction, bool value)
    {
        if (value)
        {
            SQ |= (byte)(1 << direction);
        }
        else
        {
            SQ &= (byte)~(1 << direction);
            if (!GenerateIncludeDisable(direction) && !GenerateIncludeDisable((direction + 2) % 4))
            {
                DisableGenerate(direction, false);
            }
        }
    }
    /// <summary>
    /// The mask 0x6F covers the generate and disable bits. The setter keeps bits 4 and 7 (AllowDots
    /// and the border flag). For example, SQ = 0x91 set to 0x23 becomes 0xB3.
    /// </summary>
    internal int CopyGenerate
    {
        get
        {
            return SQ & 0x6F;
        }
        set
        {
            SQ &= 0x90;
            SQ |= (byte)(value & 0x6F);
        }
    }
    internal bool DisableGenerate(int direction)
    {
        return (SQ & (32 << (direction % 2))) != 0;
    }
    internal void DisableGenerate(int direction, bool value)
    {
        if (value)
        {
            SQ |= (byte)(32 << (direction % 2));
        }
        else
        {
            SQ &= (byte)~(32 << (direction % 2));
        }
    }
    [NonSerialized] internal EventHandler<DotEvent> _OnSureBlast;
    [NonSerialized] internal EventHandler<DotEvent> _OnSureNearBlast;
    /// <summary>
    /// These setters only add handlers with +=. Through these properties, handlers can never be
    /// removed or replaced.
    /// </summary>
    internal EventHandler<DotEvent> OnSureBlast { set { _OnSureBlast += value; } }
    internal EventHandler<DotEvent> OnSureNearBlast { set { _OnSureNearBlast += value; } }
    /// <summary>
    /// Remembers the last blast ID that was delivered, so each blast reaches the handlers at most
    /// once, however many times it is reported.
    /// </summary>
    [NonSerialized] uint lastOnDestrID = 0;
    [NonSerialized] uint lastOnNearDestID = 0;
    internal void OnDestroy_Call(object sender, DotEvent args)
    {
        if ((_OnSureBlast == null) || (lastOnDestrID == args.blastArgs.blastID))
        {
            return;
        }
        lastOnDestrID = args.blastArgs.blastID;
        _OnSureBlast(sender, args);
        
    }
    internal void OnNearDestroy_Call(object sender, DotEvent args)
    {
        if ((_OnSureNearBlast == null) || (lastOnNearDestID == args.blastArgs.blastID))
        {
            return;
        }
        lastOnNearDestID = args.blastArgs.blastID;
        _OnSureNearBlast(sender, args);
    }

    [NonSerialized] internal bool HaveOnRestart;
    [NonSerialized] internal Action<Dot> DotPassEvent;
    [NonSerialized] internal Action OnRestart;
    /// <summary>
    /// Adds an undestroyed sprite tinted white.
    /// </summary>
    internal MapSprite AddSprite(Map map, int x, int y, int layer, string name) { return AddSprite(map, x, y, layer, name, false, Color.white); }
    /// <summary>
    /// For layers below 3, the connection bits are recomputed before the sprite is added, by
    /// comparing its name with the neighbours' sprites. A new name is appended to the map's table
    /// and receives the next ID, which is the table's old length.
    /// </summary>
    internal MapSprite AddSprite(Map map, int x, int y, int layer, string name, bool isDestroy, Color color)
    {
        if (layer < 3)
        {
            RecalcDirs(map, x, y, name, layer);
        }
        if (!(map.SkinSpriteNameToID.ContainsKey(name)))
        {
            map.SkinSpriteNameToID.Add(name, (byte)map.IDToSkinSpriteName.Length);
            ArrayUtility.Add(ref map.IDToSkinSpriteName, name);
        }
        MapSprite mapSprite = new MapSprite(layer, map.SkinSpriteNameToID[name], isDestroy, color);
        ArrayUtility.Add(ref SP, mapSprite);
        return mapSprite;
    }
    internal void DeleteSprite(Map map, int x, int y, int type, bool rebuildIndexes = false)
    {
        if (type < 3)
        {
            // Takes the first sprite on any layer below 3, not necessarily on the type being
            // deleted, and clears the connection bits using that sprite's name.
            MapSprite s = System.Linq.Enumerable.FirstOrDefault(SP, (MapSprite ss) => { return ss.SpriteAllign < 3; });
            if (s != null)
            {
                ClearDirs(map, x, y, s.ApproxyIDToName(map), type);
            }
        }
        // Iterates backward so that each RemoveAt shifts only entries that have already been
        // checked.
        for (int i = SP.Length - 1; i >= 0; i--)
        {
            if (SP[i].SpriteAllign == type)
            {
                ArrayUtility.RemoveAt(ref SP, i);
            }
        }

        // Renumbers every sprite in the map. Any sprite IDs held from before this call no longer
        // match the table afterwards.
        map.RebuildIndexes();
    }

    /// <summary>
    /// Static scratch vectors shared by all cells during RecalcDirs and ClearDirs.
    /// </summary>
    static VectorI cellPos; static VectorI nearPos;
    /// <summary>
    /// The code assumes (x, y) is this cell's own position, because it resets this cell's fields
    /// but writes through map.Cells[x, y]. An out-of-range neighbour marks the cell as near the
    /// border and sets the facing edge bit. For example, at (0, 0) the DownLeft neighbour sets both
    /// Down and Left. A neighbour in range is linked both ways when its sprite on the same layer
    /// has a matching trimmed name.
    /// </summary>
    internal void RecalcDirs(Map map, int x, int y, string name, int layer)
    {
        switch (layer)
        {
            case 0:
                D = 0;
                break;
            case 1:
                D1 = 0;
                break;
            case 2:
                D2 = 0;
                break;
        }
        MapBorderNear = false;
        cellPos.Set(x, y);
        for (int i = 0; i < Dirs8.Length; i++)
        {
            nearPos = cellPos + DirToVectorI[Dirs8[i]];
            if (nearPos.x < 0 || nearPos.y < 0 || nearPos.x >= map.CellsWidth || nearPos.y >= map.CellsHeight)
            {
                map.Cells[x, y].MapBorderNear = true;
                if (nearPos.y >= map.CellsHeight)
                {
                    map.Cells[x, y].SetDir(CellDir.Up, true, layer);
                }
                if (nearPos.x >= map.CellsWidth)
                {
                    map.Cells[x, y].SetDir(CellDir.Right, true, layer);
                }
                if (nearPos.y < 0)
                {
                    map.Cells[x, y].SetDir(CellDir.Down, true, layer);
                }
                if (nearPos.x < 0)
                {
                    map.Cells[x, y].SetDir(CellDir.Left, true, layer);
                }
            }
            else
            {
                string trimmedName = name.TrimBSprite();
                bool basicLayerOrNotCheck = true;
                if (layer == 0)
                {
                    // On layer 0, a neighbour that allows dots is never linked, even when the
                    // names match.
                    basicLayerOrNotCheck = !(map.Cells[nearPos.x, nearPos.y].AllowDots);
                }
                if (basicLayerOrNotCheck && System.Linq.Enumerable.Any(map.Cells[nearPos.x, nearPos.y].SP, (s) => { return s.SpriteAllign == layer && (trimmedName.Equals(s.ApproxyIDToName(map).TrimBSprite())); }))
                {
                    map.Cells[x, y].SetDir(Dirs8[i], true, layer);
                    map.Cells[nearPos.x, nearPos.y].SetDir(InverseDir(Dirs8[i]), true, layer);
                }
            }
        }
    }
    /// <summary>
    /// Clears the neighbours' bits that point back to this cell, then resets this cell's bits on
    /// the layer. The border flag is recomputed from position alone. For example, in a 5 by 4 map,
    /// cell (4, 2) lies on the right edge, so the flag is set to true.
    /// </summary>
    internal void ClearDirs(Map map, int x, int y, string name, int layer)
    {
        cellPos.Set(x, y);
        for (int i = 0; i < Dirs8.Length; i++)
        {
            nearPos = cellPos + DirToVectorI[Dirs8[i]];
            if (nearPos.x < 0 || nearPos.y < 0 || nearPos.x >= map.CellsWidth || nearPos.y >= map.CellsHeight)
            {
                continue;
            }
            else
            {
                map.Cells[nearPos.x, nearPos.y].SetDir(InverseDir(Dirs8[i]), false, layer);
            }
        }
        switch (layer)
        {
            case 0:
                D = 0;
                break;
            case 1:
                D1 = 0;
                break;
            case 2:
                D2 = 0;
                break;
        }
        MapBorderNear = (x == 0 || y == 0 || x == map.CellsWidth - 1 || y == map.CellsHeight - 1);
    }

    /// <summary>
    /// The order of Dirs8 must match DirIndex, because InverseDir relies on opposite directions
    /// being four places apart.
    /// </summary>
    static MapCell()
    {
        DirIndex = new Dictionary<CellDir, int>
        {
            { CellDir.Up, 0 },
            { CellDir.UpRight, 1 },
            { CellDir.Right, 2 },
            { CellDir.RightDown, 3 },
            { CellDir.Down, 4 },
            { CellDir.DownLeft, 5 },
            { CellDir.Left, 6 },
            { CellDir.LeftUp, 7 }
        };
        DirToVectorI = new Dictionary<CellDir, VectorI>
        {
            { CellDir.Up, VectorI.up },
            { CellDir.UpRight, VectorI.up+VectorI.right },
            { CellDir.Right, VectorI.right },
            { CellDir.RightDown, VectorI.right + VectorI.down},
            { CellDir.Down, VectorI.down },
            { CellDir.DownLeft, VectorI.down+VectorI.left },
            { CellDir.Left, VectorI.left },
            { CellDir.LeftUp, VectorI.left + VectorI.up }
        };
        Dirs4 = new CellDir[] {
            CellDir.Up,CellDir.Right,CellDir.Down,CellDir.Left
        };
        Dirs8 = new CellDir[] {
            CellDir.Up,CellDir.UpRight,CellDir.Right,CellDir.RightDown,
            CellDir.Down,CellDir.DownLeft,CellDir.Left,CellDir.LeftUp
        };
    }

    /// <summary>
    /// Compares the packed bytes and then the sprites in order. Runtime-only state such as Forces,
    /// the events and the game counter is ignored.
    /// </summary>
    public bool Equals(MapCell other)
    {
        bool b = SQ == other.SQ;
        b = b && (SQ2 == other.SQ2);
        b = b && (SQ3 == other.SQ3);
        b = b && (D == other.D);
        b = b && (D1 == other.D1);
        b = b && (D2 == other.D2);
        if (SP.Length != other.SP.Length)
        {
            return false;
        }
        for (int i = 0; i < SP.Length; i++)
        {
            b = b && SP[i].Equals(other.SP[i]);
        }
        return b;
    }

    /// <summary>
    /// MemberwiseClone also copies the event delegates and runtime fields, so the copy starts with
    /// the same handlers. The sprites are cloned one by one so the two cells do not share them.
    /// </summary>
    public object Clone()
    {
        MapCell other = (MapCell)MemberwiseClone();
        other.SP = new MapSprite[SP.Length];
        for (int i = 0; i < SP.Length; i++)
        {
            other.SP[i] = (MapSprite)SP[i].Clone();
        }
        return other;
    }
}
