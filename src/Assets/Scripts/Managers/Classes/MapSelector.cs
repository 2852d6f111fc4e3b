/*
 * Drives one map slot in a menu: a chosen map is shown through MapFiller, and with none chosen a
 * random map is described by MapConfig. Pressing the slot button runs Call, which moves the shared
 * Menu_MAPSELECT window to this slot and opens it with OnSelect as the callback. OnSelect and
 * Initialize both store mapSelected, update the title, switch between the filler and config panels
 * through OnMapChangedLocal and raise OnMapChanged. GetMap returns the selected map or generates
 * one from config data, filling the bonus dictionary from whichever panel applies.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using static SessionManager;

internal class MapSelector : MonoBehaviour
{
    public MapFiller targetFiller;
    public MapConfig targetConfig;
    ISubMenu SubMenuInteface;

    public ButtonOverride buttonOverride;

    public Button additionalBlock;
    public Text MapName;
    public Text TILE, SelectMapText, SelectMapText2;

    public GameObject[] FADE, UNFADE;
    /// <summary>
    /// True after Initialize or a selection; cleared in OnDisable.
    /// </summary>
    internal bool wasInit;

    internal Map mapSelected;
    internal System.EventHandler OnMapChanged;

    /// <summary>
    /// Makes AwakeManual subscribe Call to the button only once, even if both Awake and a direct
    /// call run it.
    /// </summary>
    bool wasAwake;
    public bool EditorEnable;
    public bool AdditionalBlock = false;
    internal void Awake()
    {
        // Setup is skipped until MainManager is initialized, and AwakeManual must then be called
        // later.
        if (!MainManager.wasInit)
            return;

        AwakeManual();
    }
    internal void AwakeManual()
    {
        if (wasAwake) return;
        wasAwake = true;

        SubMenuInteface = GetComponentInParent<ISubMenu>();
        buttonOverride.onClick += Call;
    }
    internal void OnMapChangedLocal(Map map)
    {
        mapSelected = map;
        // The prompt shows only when no map is chosen and the first UNFADE object is visible.
        SelectMapText.gameObject.SetActive(map == null && UNFADE[0].gameObject.activeInHierarchy);
        if (map == null)
        {
            targetFiller.gameObject.SetActiveFix(false);
            targetConfig.gameObject.SetActiveFix(true);
        }
        else
        {
            targetFiller.gameObject.SetActiveFix(true);
            targetConfig.gameObject.SetActiveFix(false);

            targetFiller.Fill(map);
            // The remembered goal value for this map is passed so the dropdown opens on it.
            targetFiller.UpdateGoalValues(map.MapParamsStruct.goal[0], StaticField<MapDataManager>.get.lastGoalSelect(map));
        }
    }

    private void OnDisable()
    {
        wasInit = false;
    }

    void Call()
    {
        StaticField<MainManager>.get.EventBraker(this, null);

        // The single shared selection window is moved under this slot's parent at this slot's
        // sibling index, so it appears in the slot's place.
        if (StaticField<Menu_MAPSELECT>.get.transform.parent != transform.parent)
        {
            StaticField<Menu_MAPSELECT>.get.transform.SetParent(transform.parent);
            StaticField<Menu_MAPSELECT>.get.transform.SetSiblingIndex(transform.GetSiblingIndex());
        }

        StaticField<Menu_MAPSELECT>.get.GetComponent<RectTransform>().OffsetXtoZero();

        targetFiller.EditButton.transform.parent.gameObject.SetActive(true);

        SelectMapText.text = StaticField<TextManager>.get.selectMap;
        if (SelectMapText2 != null)
            SelectMapText2.text = StaticField<TextManager>.get.selectMap;
        // FADE objects are hidden and UNFADE objects shown while the window is open; OnSelect
        // reverses both.
        foreach (var g in FADE)
            g.SetActive(false);
        foreach (var u in UNFADE)
            u.SetActive(true);
        StaticField<Menu_MAPSELECT>.get.OpenMapWindow(mapSelected, SubMenuInteface, OnSelect, this);
    }
    void OnSelect(Map map)
    {
        targetFiller.EditButton.transform.parent.gameObject.SetActive(EditorEnable);

        foreach (var g in FADE)
            g.SetActive(true);
        foreach (var u in UNFADE)
            u.SetActive(false);
        mapSelected = map;

        TILE.text = mapSelected != null ? StaticField<TextManager>.get.MAP : StaticField<TextManager>.get.randomMap;
        OnMapChangedLocal(mapSelected);

        OnMapChanged(this, null);
        wasInit = true;

        StaticField<MenuManager>.get.RefreshWindows(-1);
    }

    public void OpenEnitor()
    {
        // Editing needs a concrete map, so a random-map slot ignores the request.
        if (mapSelected == null) return;
        StaticField<Menu_MAPSELECT>.get.currentSelected = mapSelected;
        StaticField<Menu_MAPSELECT>.get.OpenMapEditWindow_Sub(SubMenuInteface, OnSelect, this);
    }



    internal bool Initialize(string uniqueID)
    {
        wasInit = true;
        targetFiller.EditButton.transform.parent.gameObject.SetActive(EditorEnable);

        if (additionalBlock != null)
            additionalBlock.gameObject.SetActive(AdditionalBlock);

        if (string.IsNullOrEmpty(uniqueID))
        {
            mapSelected = null;
        }
        else
        {
            // An unknown ID is treated like an empty one and falls back to a random map.
            mapSelected = StaticField<MapDataManager>.get.UniqueIDToMap.ContainsKey(uniqueID) ? StaticField<MapDataManager>.get.UniqueIDToMap[uniqueID] : null;
        }

        MapName.text = StaticField<TextManager>.get.browse;
        TILE.text = mapSelected != null ? StaticField<TextManager>.get.MAP : StaticField<TextManager>.get.randomMap;
        OnMapChangedLocal(mapSelected);
        OnMapChanged(this, null);
        return true;
    }

    public Map GetMap(ref Dictionary<string, int> bonuses, MenuStatesStrcut menuStates)
    {
        // Copies the menu fields used for generation into a MapConfigData for the overload below.
        MapConfigData mapConfig = new MapConfigData
        {
            FS_Difficul = menuStates.FS_Difficul,
            FSMapBonus = menuStates.FSMapBonus,
            FS_GoalValIndex = menuStates.FS_GoalValIndex,
            FS_Goal = menuStates.FS_Goal,
            FS_SizeIndexX = menuStates.FS_SizeIndexX,
            FS_SizeIndexY = menuStates.FS_SizeIndexY,
            FS_skinName = menuStates.FS_skinName
        };
        return GetMap(ref bonuses, mapConfig);
    }
    public Map GetMap(ref Dictionary<string, int> bonuses, MapConfigData mapConfig)
    {
        // A null selection means a random map: the generator gets the size, goal, goal value,
        // difficulty and skin from the config data, and bonuses come from the config's sequence
        // for that goal. A chosen map takes its bonuses from the filler's sequence. In both cases
        // the caller's dictionary is replaced.
        Map map = mapSelected;
        if (map == null)
        {
            MapData.MapGenerator mg = StaticField<MapDataManager>.get.mapGenerator;
            MapCreateParams mcp = new MapCreateParams
            {
                Height = targetConfig.DropDown_SizeX.GetParsteInt(mapConfig.FS_SizeIndexX),
                Width = targetConfig.DropDown_SizeY.GetParsteInt(mapConfig.FS_SizeIndexY),
                goal = new GoalType[] { mapConfig.FS_Goal },
                goalValue = new int[] { StaticField<GoalManager>.get.GetGoalValue(mapConfig.FS_Goal, mapConfig.FS_GoalValIndex) },
                diffucult = mapConfig.FS_Difficul,
                MapSkinName = StaticField<MapDataManager>.get.GetSkin(mapConfig.FS_skinName).NameSkin
            };
            map = mg.GenerateMap(mcp);
            bonuses = BonusSequence.GetValues(targetConfig.bonusSequence.Values, mapConfig.FS_Goal, null);
        }
        else
        {
            bonuses = BonusSequence.GetValues(targetFiller.bonusSequence.Values, null, map);
        }

        return map;
    }
}
