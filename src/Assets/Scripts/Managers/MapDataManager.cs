// Keeps the maps (the game's forever maps and the personal map files), their order, the map skins and map screenshots.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Online;
using UnityEngine;

internal class MapDataManager : StaticField<MapDataManager>
{
    public MapSkinRefScriptable MapSkinRef;
    public List<Map> foreverMaps = new List<Map>();
    public int JpgQual = 75;
    public int JpgSize = 256;

    internal MapData.MapGenerator mapGenerator = new MapData.MapGenerator();
    internal List<Map> loadedMaps = new List<Map>();
    /// <summary>
    /// Every registered map by UniqueID, both forever and personal maps. loadedMaps holds the
    /// display order.
    /// </summary>
    internal Dictionary<string, Map> UniqueIDToMap = new Dictionary<string, Map>();
    /// <summary>
    /// Each map's position in loadedMaps. It is rebuilt only by UpdateSibbilding.
    /// </summary>
    internal Dictionary<string, int> IdToSiblidingIndex = new Dictionary<string, int>();

    /// <summary>
    /// The last goal value chosen per map, kept in memory only.
    /// </summary>
    private readonly Dictionary<string, int> lastGoals = new Dictionary<string, int>();

    /// <summary>
    /// Personal maps are stored as "&lt;name&gt;.map" under persistentDataPath/Maps.
    /// </summary>
    private string MapsFolder { get { return Path.Combine(Application.persistentDataPath, "Maps"); } }

    private string MapFile(string fileName)
    {
        return Path.Combine(MapsFolder, fileName + ".map");
    }

    public override void Awake()
    {
        base.Awake();
        LoadMaps();
    }

    private void LoadMaps()
    {
        foreach (var map in foreverMaps)
        {
            map.StaticMap = true;
            // A forever map with no file name takes its UniqueID as its file name.
            if (string.IsNullOrEmpty(map.loadFileUniqueName))
                map.loadFileUniqueName = map.UniqueID;
            UniqueIDToMap[map.UniqueID] = map;
        }

        List<Map> personal = new List<Map>();
        if (Directory.Exists(MapsFolder))
        {
            foreach (string file in Directory.GetFiles(MapsFolder, "*.map"))
            {
                Map map = ReadMap(file);
                // A file that fails to read is skipped and left on disk, because ReadMap returns
                // null on any exception.
                if (map == null)
                    continue;
                // The file's own name becomes the map's file name, so saving writes back to the
                // same file.
                map.loadFileUniqueName = Path.GetFileNameWithoutExtension(file);
                Map known;
                // A file whose UniqueID is already registered adds no map. For a forever map only
                // its MapWinData is taken from the file; a personal map with a duplicate ID is
                // dropped.
                if (UniqueIDToMap.TryGetValue(map.UniqueID, out known))
                {
                    if (known.StaticMap)
                        known.MapWinData = map.MapWinData;
                    continue;
                }
                UniqueIDToMap.Add(map.UniqueID, map);
                personal.Add(map);
            }
        }

        // Forever maps come first, in their list order. Personal maps follow by their position in
        // the saved "|"-joined order. IDs not in that order get int.MaxValue and go last, keeping
        // the file order among themselves because OrderBy is stable.
        string[] order = PlayerPrefs.GetString("MapsOrder").Split('|');
        loadedMaps = foreverMaps.Concat(personal.OrderBy(m =>
        {
            int i = Array.IndexOf(order, m.UniqueID);
            return i == -1 ? int.MaxValue : i;
        })).ToList();
        UpdateSibbilding();
    }

    private Map ReadMap(string file)
    {
        try
        {
            // The file text is decoded with CoderAndCompress, the same coding SaveMap writes.
            return (Map)File.ReadAllText(file).DESERIALIZE_SINGLE(ScriptExtensions.Compress.CoderAndCompress);
        }
        catch
        {
            return null;
        }
    }

    internal Map CheckFileMap(string fileName)
    {
        // Returns null for an empty name or a missing file, and ReadMap returns null for an
        // unreadable one.
        if (string.IsNullOrEmpty(fileName) || !File.Exists(MapFile(fileName)))
            return null;
        return ReadMap(MapFile(fileName));
    }

    internal void SaveMap(Map map, string fileName)
    {
        Directory.CreateDirectory(MapsFolder);
        File.WriteAllText(MapFile(fileName), map.SERIALIZE_SINGLE(ScriptExtensions.Compress.CoderAndCompress));
    }

    internal void RegistratePersonalMap(Map map, bool save)
    {
        if (string.IsNullOrEmpty(map.loadFileUniqueName))
            map.loadFileUniqueName = map.UniqueID;
        string baseName = map.loadFileUniqueName;
        // Appends " 1", " 2" and so on to the base name until no registered map with another
        // UniqueID uses the name. For example, if "Level" and "Level 1" are both taken, the result
        // is "Level 2". Only registered maps are checked, not files on disk.
        for (int n = 1; UniqueIDToMap.Values.Any(m => m.UniqueID != map.UniqueID && m.loadFileUniqueName == map.loadFileUniqueName); n++)
            map.loadFileUniqueName = baseName + " " + n;
        UniqueIDToMap[map.UniqueID] = map;
        if (save)
            SaveMap(map, map.loadFileUniqueName);
    }

    internal void UnloadAndDeletePersonalMap(Map map)
    {
        // Forever maps are never unregistered or deleted here.
        if (map.StaticMap)
            return;
        // Only the ID lookup and the file are cleared. loadedMaps and IdToSiblidingIndex are not
        // touched here.
        UniqueIDToMap.Remove(map.UniqueID);
        if (!string.IsNullOrEmpty(map.loadFileUniqueName) && File.Exists(MapFile(map.loadFileUniqueName)))
            File.Delete(MapFile(map.loadFileUniqueName));
    }

    internal void UpdateSibbilding()
    {
        IdToSiblidingIndex.Clear();
        for (int i = 0; i < loadedMaps.Count; i++)
            IdToSiblidingIndex[loadedMaps[i].UniqueID] = i;
        // Only personal IDs are saved, since forever maps always come first on load.
        PlayerPrefs.SetString("MapsOrder", string.Join("|", loadedMaps.Where(m => !m.StaticMap).Select(m => m.UniqueID).ToArray()));
        PlayerPrefs.Save();
    }

    internal string GetUniqueID()
    {
        string id;
        // Draws a new GUID again whenever it collides with a registered ID.
        do
            id = Guid.NewGuid().ToString("N");
        while (UniqueIDToMap.ContainsKey(id));
        return id;
    }

    internal Map EditorNewMap()
    {
        // The size is the larger of the last editor size and the first map-size option.
        int size = Math.Max(StaticField<SessionManager>.get.MenuStates.ED_lastSize, StaticField<Menu_MAPPARAMS>.get.mapSize[0]);
        Map map = mapGenerator.GenerateMap(new MapCreateParams
        {
            Width = size,
            Height = size,
            goal = new GoalType[] { GoalType.Score },
            goalValue = new int[] { StaticField<GoalManager>.get.GetGoalValue(GoalType.Score, 0) },
            diffucult = Difficult.Normal,
            MapSkinName = GetSkin(0).NameSkin
        }, null);
        map.UniqueID = GetUniqueID();
        map.DysplayName = "New Map";
        // The map is appended to loadedMaps, but IdToSiblidingIndex and the saved order change
        // only when UpdateSibbilding runs.
        loadedMaps.Add(map);
        RegistratePersonalMap(map, true);
        return map;
    }

    internal Map DublicateMap(Map map)
    {
        Map copy = (Map)map.Clone();
        // The copy starts with the source's file name. RegistratePersonalMap appends a number when
        // another registered map with a different UniqueID uses that name.
        copy.loadFileUniqueName = map.loadFileUniqueName;
        loadedMaps.Add(copy);
        RegistratePersonalMap(copy, true);
        return copy;
    }

    /// <summary>
    /// Returns null when no goal was remembered for this map.
    /// </summary>
    internal int? lastGoalSelect(Map map)
    {
        int value;
        if (lastGoals.TryGetValue(map.UniqueID, out value))
            return value;
        return null;
    }

    internal void lastGoalSelect(Map map, int goalValue)
    {
        lastGoals[map.UniqueID] = goalValue;
    }

    internal Texture2D TakeScreenCurrently(Camera cam, Rect rect)
    {
        // The texture is at least 1x1. ReadPixels copies the rect of the active render target to
        // its corner, and Apply uploads the pixels.
        Texture2D tex = new Texture2D(Mathf.Max(1, (int)rect.width), Mathf.Max(1, (int)rect.height), TextureFormat.ARGB32, false);
        tex.ReadPixels(rect, 0, 0);
        tex.Apply();
        return tex;
    }

    internal MapSkin GetSkin(int index)
    {
        MapSkin skin = MapSkinRef.localSkins[index];
        // InitializeFastDics runs on every lookup before the skin is returned.
        skin.InitializeFastDics();
        return skin;
    }

    internal MapSkin GetSkin(string skinName)
    {
        return GetSkin(GetSkinIndex(skinName));
    }

    internal int GetSkinIndex(string skinName)
    {
        // An unknown name falls back to index 0, so GetSkin(string) still returns a skin.
        // SkinAwaliableAnyWay tells whether the name really exists.
        return Math.Max(0, MapSkinRef.localSkins.FindIndex(s => s.NameSkin == skinName));
    }

    internal bool SkinAwaliableAnyWay(string skinName)
    {
        return MapSkinRef.localSkins.Any(s => s.NameSkin == skinName);
    }

    internal bool SkinAwaliable(string skinName)
    {
        return SkinAwaliableAnyWay(skinName) && !SkinLocked(GetSkin(skinName));
    }

    private bool SkinLocked(MapSkin skin)
    {
        // A skin is locked only when it is hidden and its store item's paid count is not 1.
        return skin.HideSkin && Store.get.GetPaid(skin.StoreID) != 1;
    }

    internal Sprite[] GetSkinTileImages()
    {
        // These arrays follow localSkins order, so entry i matches skin index i.
        return MapSkinRef.localSkins.Select(s => s.TileImage).ToArray();
    }

    internal Color[] GetSkinTileColors()
    {
        return MapSkinRef.localSkins.Select(s => s.TileImageColor).ToArray();
    }

    internal bool[] GetSkinHideValue()
    {
        return MapSkinRef.localSkins.Select(SkinLocked).ToArray();
    }
}
