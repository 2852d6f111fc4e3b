/*
 * Holds map skins, each with five sprite lists (Wall, BG, FG, Destroy, Global, by index 0 to 4).
 * InitializeFastDics links each list into a NextSprite chain and builds name-to-sprite and
 * name-to-index caches; the name lookups and GetSpriteByID need it first, since cacheDics is null
 * until then. Lookups that miss fall back to the first entry of a list or to skin 0 from
 * MapDataManager. The Destroy list always merges in skin 0's destroy sprites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class MapSkinRefScriptable : ScriptableObject
{
    [SerializeField] internal List<MapSkin> localSkins = new List<MapSkin>();
}

[Serializable]
class MapSkinGlobalSprite 
{
    [SerializeField] internal Sprite sprite;
    [SerializeField] internal string ApplroxyName;
    [SerializeField] internal int AddParams;
    /// <summary>
    /// Set to the next list entry during chain building; the last entry gets null.
    /// </summary>
    [NonSerialized] internal MapSkinGlobalSprite NextSprite;

    [SerializeField] internal Color color = Color.white;

    /// <summary>
    /// Follows NextSprite offset times; for example, offset 2 on the first entry returns the third,
    /// and zero or a negative offset returns this entry.
    /// </summary>
    internal MapSkinGlobalSprite GetOffset(int offset)
    {
        var here = this;
        while (offset-- > 0)
            here = here.NextSprite;
        return here;
    }
    /// <summary>
    /// Copies the serialized fields only, so NextSprite must be relinked on the copy.
    /// </summary>
    internal MapSkinGlobalSprite Clone()
    {
        MapSkinGlobalSprite sp = new MapSkinGlobalSprite()
        {
            sprite = sprite,
            color = color,
            ApplroxyName = ApplroxyName,
            AddParams = AddParams
        };
        return sp;
    }
}
[Serializable]
class MapSkin : ICloneable
{
    /// <summary>
    /// The sprite lists are deep-copied so edits stay on the clone. The destroy scratch list is
    /// recreated and wasInis is reset so InitializeFastDics rebuilds caches for the new lists;
    /// until then the clone shares cacheDics with the source.
    /// </summary>
    public object Clone()
    {
        MapSkin C = (MapSkin)this.MemberwiseClone();
        C.destroySprites = new MyDoubleList<string, MapSkinGlobalSprite>();
        C.wasInis = false;

        C.S_Wall = C.S_Wall.Select(s => s.Clone()).ToList();
        C.S_BG = C.S_BG.Select(s => s.Clone()).ToList();
        C.S_FG = C.S_FG.Select(s => s.Clone()).ToList();
        C.S_Destroy = C.S_Destroy.Select(s => s.Clone()).ToList();
        C.S_Global = C.S_Global.Select(s => s.Clone()).ToList();

        return C;
    }

    [SerializeField] internal string NameSkin = "Skin Name";
    [SerializeField] internal string StoreID = "StoreID";
    [SerializeField] internal bool HideSkin = true;
    [SerializeField] internal SkinEnveromentType SkinEnveroment;

    [SerializeField] internal Sprite TileImage;

    /// <summary>
    /// The tile colour is kept as four floats and exposed as a Color through TileImageColor.
    /// </summary>
    [SerializeField] float r = 1;
    [SerializeField] float g = 1;
    [SerializeField] float b = 1;
    [SerializeField] float a = 1;

    [SerializeField] internal List<MapSkinGlobalSprite> S_Wall = new List<MapSkinGlobalSprite>();
    [SerializeField] internal List<MapSkinGlobalSprite> S_BG = new List<MapSkinGlobalSprite>();
    [SerializeField] internal List<MapSkinGlobalSprite> S_FG = new List<MapSkinGlobalSprite>();
    [SerializeField] internal List<MapSkinGlobalSprite> S_Destroy = new List<MapSkinGlobalSprite>();
    [SerializeField] internal List<MapSkinGlobalSprite> S_Global = new List<MapSkinGlobalSprite>();

    /// <summary>
    /// One static buffer is filled per get; Color is a struct, so callers receive their own copy.
    /// </summary>
    static Color tc;
    internal Color TileImageColor
    {
        get { tc.r = r; tc.g = g; tc.b = b; tc.a = a; return tc; }
        set { r = value.r; g = value.g; b = value.b; a = value.a; }
    }
    /// <summary>
    /// Scratch list that GetList(3) clears and refills on every call.
    /// </summary>
    [NonSerialized] MyDoubleList<string,MapSkinGlobalSprite> destroySprites = new MyDoubleList<string, MapSkinGlobalSprite>();

    internal class CacheDics
    {
        internal Dictionary<string, MapSkinGlobalSprite> NameToSprite = new Dictionary<string, MapSkinGlobalSprite>();
        internal Dictionary<string, int> NameToID = new Dictionary<string, int>();
    }

    [NonSerialized] internal CacheDics[] cacheDics;
    [NonSerialized] private bool wasInis = false;
    /// <summary>
    /// Fixed at 5 to match the cases of GetList.
    /// </summary>
    internal int TypeLength
    {
        get
        {
            return 5;
        }
    }
    /// <summary>
    /// Runs once per instance. Names flagged by IsFastSecondSprite are chained but not cached,
    /// duplicate names are logged and skipped, and the trimmed name maps to the first entry that
    /// produces it. Type 3 reads skin 0 through MapDataManager, so that manager must be ready.
    /// </summary>
    internal void InitializeFastDics()
    {
        if (wasInis)
            return;
        wasInis = true;

        cacheDics = new CacheDics[TypeLength];
        for (int type = 0; type < TypeLength; type++)
        {
            cacheDics[type] = new CacheDics();
            var list = GetList(type);
            MapSkinGlobalSprite last = null;
            for (int i = 0; i < list.Count; i++)
            {
                if (last != null)
                    last.NextSprite = list[i];
                last = list[i];
                list[i].NextSprite = null;
                if(list[i].ApplroxyName.IsFastSecondSprite())
                    continue;
                if (cacheDics[type].NameToSprite.ContainsKey(list[i].ApplroxyName))
                {
                    Debug.LogError("Sprite have name");
                    continue;
                }
                cacheDics[type].NameToSprite.Add(list[i].ApplroxyName, list[i]);
                cacheDics[type].NameToID.Add(list[i].ApplroxyName, i);

                string trimmedName = list[i].ApplroxyName.FastTrimBSprite();

                if (!cacheDics[type].NameToSprite.ContainsKey(trimmedName))
                {
                    cacheDics[type].NameToSprite.Add(trimmedName, list[i]);
                    cacheDics[type].NameToID.Add(trimmedName, i);
                }
            }
        }
    }

    /// <summary>
    /// Labels in the same order as the GetList type indices.
    /// </summary>
    internal static string[] spriteAlignTypes = new string[]
    {
        "Wall" ,"BG" ,"FG", "Destroy", "Global"
    };

    internal List<MapSkinGlobalSprite> GetList(int type)
    {
        switch (type)
        {
            case 0: return S_Wall;
            case 1: return S_BG;
            case 2: return S_FG;
            // Starts from this skin's destroy sprites and inserts skin 0's sprites whose names are
            // missing at the front, in skin 0 order. It returns the shared scratch list, so the
            // next call to this case overwrites it.
            case 3:
            {
                destroySprites.Clear();
                int ID = 0;
                foreach (var item in S_Destroy)
                    destroySprites.Add(item.ApplroxyName, item);
                foreach (var item in StaticField<MapDataManager>.get.GetSkin(0).S_Destroy)
                {
                    if (!destroySprites.ContainsKey(item.ApplroxyName))
                        destroySprites.Insert(ID++, item.ApplroxyName, item);
                }
                MapSkinGlobalSprite last = null;
                for (int i = 0; i < destroySprites.Count; i++)
                {
                    if (last != null)
                        last.NextSprite = destroySprites.listValues[i];
                    last = destroySprites.listValues[i];
                    destroySprites.listValues[i].NextSprite = null;
                }
                return destroySprites.listValues;
            }
            case 4: return S_Global;
            default: throw new Exception("type out of range");
        }
    }
    /// <summary>
    /// converter maps ApproxyID to a sprite name. An ID past its end returns the first sprite of
    /// that align. A miss on both the full and trimmed names returns the first entry for Wall, BG
    /// and FG, and asks skin 0 by trimmed name for Destroy and Global.
    /// </summary>
    internal MapSkinGlobalSprite GetSpriteByID(MapSprite mapSprite, ref string[] converter)
    {
        if (mapSprite.ApproxyID >= converter.Length)
            return this[mapSprite.SpriteAllign, 0];
        string approxyName = converter[mapSprite.ApproxyID];
        if (!cacheDics[mapSprite.SpriteAllign].NameToSprite.ContainsKey(approxyName))
        {
            approxyName = approxyName.FastTrimBSprite();
            if (!cacheDics[mapSprite.SpriteAllign].NameToSprite.ContainsKey(approxyName))
            {
                if (mapSprite.SpriteAllign < 3)
                    return this[mapSprite.SpriteAllign, 0];
                return StaticField<MapDataManager>.get.GetSkin(0)[mapSprite.SpriteAllign, approxyName];
            }
        }
        return cacheDics[mapSprite.SpriteAllign].NameToSprite[approxyName];
    }
    /// <summary>
    /// Destroy and Global match exact names only and defer to skin 0, or to the first entry when
    /// this is skin 0. The other types try the trimmed name and then the first entry, or skin 0
    /// when this list is empty.
    /// </summary>
    internal MapSkinGlobalSprite this[int type, string appName]
    {
        get 
        {
            if (type == 4 || type == 3)
            {
                if (!cacheDics[type].NameToSprite.ContainsKey(appName))
                {
                    if (StaticField<MapDataManager>.get.GetSkin(0) == this)
                        return this[type, 0];
                    return StaticField<MapDataManager>.get.GetSkin(0)[type, appName];
                }
                return cacheDics[type].NameToSprite[appName];
            }
            if (!cacheDics[type].NameToSprite.ContainsKey(appName))
            {
                appName = appName.FastTrimBSprite();
                if (!cacheDics[type].NameToSprite.ContainsKey(appName))
                {
                    if (GetList(type).Count == 0)
                        return StaticField<MapDataManager>.get.GetSkin(0)[type, appName];
                    return this[type, 0];
                }
            }
            return cacheDics[type].NameToSprite[appName];
        }
    }
    /// <summary>
    /// An empty list borrows the first entry of the same type from the first local skin; an index
    /// at or past the count wraps to 0.
    /// </summary>
    internal MapSkinGlobalSprite this[int type, int i]
    {
        get
        {
            if (GetList(type).Count == 0)
                return StaticField<MapDataManager>.get.MapSkinRef.localSkins[0].GetList(type)[0];
            if (i >= GetList(type).Count)
                i = 0;
            return GetList(type)[i];
        }
    }
}
