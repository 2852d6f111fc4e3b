/*
 * Stores tournament progress under the key "TOUR" as a three-slot TOUR_DATA array, one slot per
 * on-screen player count. The slot is DEF_PlayerCountIndex minus one, so that index must be 1 to
 * 3. The menu loads the array on open and picks or creates the current slot. It lists the allowed
 * tournament sizes from PLAYERTARGET and sends the chosen data to the names or table menu. Back
 * and explicit saves write the whole array, including the current slot. ROUND_DATA and ROUND_MAP
 * hold each round's state and resolve a round's map, either a stored custom map or one generated
 * from its config.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
[Serializable] internal class TOUR_DATA
{
    [SerializeField] internal int ScreenPlayerCount;
    [SerializeField] internal int TotalPlayerCount;
    [SerializeField] internal TOURTYPE TourType;
    [SerializeField] internal bool TourWasStart;
    [SerializeField] internal STAGE_DATA[] stage_data;
    [SerializeField] internal ActivePlayersSortData activePlayerData;
    /// <summary>
    /// Flattens the rounds of all stages, stage by stage, keeping each stage's own order.
    /// </summary>
    internal ROUND_DATA[] AllRounds { get { return stage_data.Select(s => s.round_data).SelectMany(t =>t).ToArray(); } }
}

[Serializable] internal class ROUND_DATA
{
    public int RoundLocalIndex;
    public int StageIndex;
    public int PlayersCount;
    /// <summary>
    /// -1 means no winner yet. wasComplete tests exactly this value.
    /// </summary>
    public int winnerIndex = -1;
    public int nextLocalRound = -1;
    public int nextLineLocalPos = -1;
    public int fallBackPlayerId = -1;
    public GoalType[] firstValueGoal;
    public Dint[] firstValue;
    public Dint[] secondValue;
    public ROUND_MAP[] roundMaps;
    public Map[] generatedMap;
    public Dictionary<string, int>[] generatedBonus;
    /// <summary>
    /// Every per-slot array is created with four entries, so callers can index 0 to 3 without
    /// null-checking the arrays.
    /// </summary>
    internal ROUND_DATA()
    {
        firstValueGoal = new GoalType[4];
        firstValue = new Dint[4];
        secondValue = new Dint[4];
        roundMaps = new ROUND_MAP[4];
        generatedMap = new Map[4];
        generatedBonus = new Dictionary<string, int>[4];
    }
    public bool wasComplete { get { return winnerIndex != -1; } }

}
[Serializable]  internal class ROUND_MAP
{
    public bool useCustomMap;
    public string uniqueMapID;
    public bool wasInit;
    public MapConfigData mapConfig;

    public ROUND_MAP() { }
    public ROUND_MAP(ROUND_MAP rm)//Copy
    {
        useCustomMap = rm.useCustomMap;
        uniqueMapID = rm.uniqueMapID;
        wasInit = rm.wasInit;
        mapConfig = rm.mapConfig;
    }

    /// <summary>
    /// A custom map counts only if its ID is non-empty and registered in MapDataManager. A
    /// generated map counts only once its config was initialised.
    /// </summary>
    internal bool HaveMap()
    {
        if (useCustomMap)
        {
            if (string.IsNullOrEmpty(uniqueMapID)) return false;
            if (!StaticField<MapDataManager>.get.UniqueIDToMap.ContainsKey(uniqueMapID)) return false;
            return true;
        }
        else
        {
            if (!wasInit) return false;
            return true;
        }
    }

    /// <summary>
    /// A custom map with a missing ID returns null rather than generating one. A generated map is
    /// built from mapConfig, and bonuses are then filled through the ref argument.
    /// </summary>
    internal Map GetMap(MapSelector mapSelector,ref Dictionary<string,int> bonuses)
    {
        Map res = null;
        if (useCustomMap)
        {
            if (string.IsNullOrEmpty(uniqueMapID)) return null;
            if (!StaticField<MapDataManager>.get.UniqueIDToMap.ContainsKey(uniqueMapID)) return null;
            res = StaticField<MapDataManager>.get.UniqueIDToMap[uniqueMapID];
        }
        // This is also reached when a custom ID maps to a null entry.
        if (res == null)
        {
            if (!wasInit) return null;
            var mapGen = StaticField<MapDataManager>.get.mapGenerator;
            var createParams = new MapCreateParams()
            {
                Height = mapSelector.targetConfig.DropDown_SizeX.GetParsteInt(mapConfig.FS_SizeIndexX, 'x'),
                Width = mapSelector.targetConfig.DropDown_SizeY.GetParsteInt(mapConfig.FS_SizeIndexY, 'x'),
                goal = new GoalType[] { mapConfig.FS_Goal },
                goalValue = new int[] { StaticField<GoalManager>.get.GetGoalValue(mapConfig.FS_Goal,mapConfig.FS_GoalValIndex) },
                diffucult = mapConfig.FS_Difficul,
                MapSkinName = StaticField<MapDataManager>.get.GetSkin(mapConfig.FS_skinName).NameSkin
            };
            res = mapGen.GenerateMap(createParams);
            // Bonuses come from the config's own FSMapBonus when it is set, and from the generated
            // map's bonus otherwise.
            bonuses = BonusSequence.GetValues(mapConfig.FSMapBonus ?? res.MapParamsStruct.mapBonus, mapConfig.FS_Goal);
        }
        else bonuses = BonusSequence.GetValues(res.MapParamsStruct.mapBonus, null, res);
        return res;
    }
}


class Menu_TOUR_TYPE : SubMenu<Menu_TOUR_TYPE>
{
    public ButtonOverride[] PlayerButtons;
    public ButtonOverride[] TourButtons;
    public GameObject NEWGAME_OBJECT;
    public GameObject OLDGAME_OBJECT;
    TOURTYPE tourType;
    /// <summary>
    /// For bestof, maps on-screen players to allowed tournament totals. For example, 3 players can
    /// run 6 or 9 in total. Only bestof has entries, so a lookup with any other tour type throws
    /// KeyNotFoundException.
    /// </summary>
    Dictionary<TOURTYPE, Dictionary<int, int[]>> PLAYERTARGET = new Dictionary<TOURTYPE, Dictionary<int, int[]>>()
    {
        {
            TOURTYPE.bestof,new Dictionary<int, int[]>()
            {
                {2,new[] {4,8 }},
                {3,new[] {6,9 }},
                {4,new[] {8,12,16 }}
            }
        }
    };
    internal ISubMenu callBackSubMenu;
    protected override void RefrasheStates()
    {
        // Rebuilds the player list if it is missing or its length no longer matches the chosen
        // total.
        if (lastTourData.activePlayerData == null
            || lastTourData.TotalPlayerCount!=lastTourData.activePlayerData.PlayersList.Length)
            UpdateActivePlayerData();
        // Marks the player button whose target equals the stored total.
        for (int i = 0; i < PlayerButtons.Length; i++)
            PlayerButtons[i].param[1].SetActive(i == ArrayUtility.IndexOf(current_PLAYERTARGET, lastTourData.TotalPlayerCount));
        for (int i = 0; i < TourButtons.Length; i++)
            TourButtons[i].param[0].SetActive(i == (int)tourType);
    }
    int[] current_PLAYERTARGET { get { return PLAYERTARGET[tourType][lastTourData.ScreenPlayerCount]; } }

    private void SelectPlayersCount(int index)
    {
        // A changed total drops the stages, because the old bracket no longer fits the player
        // count.
        if (lastTourData.TotalPlayerCount != PLAYERTARGET[tourType][lastTourData.ScreenPlayerCount][index])
            lastTourData.stage_data = null;
        // For example, 2 on-screen players and index 1 give a total of 8.
        lastTourData.TotalPlayerCount = PLAYERTARGET[tourType][lastTourData.ScreenPlayerCount][index];
        UpdateActivePlayerData();
        StaticField<Menu_TOUR_NAMES>.get.SendData = lastTourData;
        StaticField<Menu_TOUR_NAMES>.get.OpenWindow(this, null, true);
    }

    private void UpdateActivePlayerData()
    {
        if (lastTourData.activePlayerData == null) lastTourData.activePlayerData = new ActivePlayersSortData();
        var menuStates = StaticField<SessionManager>.get.MenuStates;

        // Uses the menu states' player row for the chosen total. For example, 8 players read
        // activePlayers[7].
        var playersData = menuStates.activePlayers[lastTourData.TotalPlayerCount - 1].PlayersList.ToArray();
        // Each entry first records its position before sorting, so it can still be matched to the
        // global list after reordering.
        for (int i = 0; i < playersData.Length; i++) playersData[i].PTRtoGlobal = (byte)i;
        // Sorts by SibildPos for the player count minus one. Array.Sort is not stable, so entries
        // with equal positions may swap.
        Array.Sort(playersData, (l, r) => l.SibildPos(playersData.Length-1) - r.SibildPos(playersData.Length - 1));

        lastTourData.activePlayerData.PlayersList = playersData;
    }

    public void CreateNewGame()
    {
        // Only after the user confirms does it clear this slot and reopen the window, which then
        // creates a fresh TOUR_DATA.
        StaticField<WindowsManager>.get.ShowConformWindow(StaticField<TextManager>.get.CREATE_AND_CLEAR_TOURNIR, null, () => { ClearTourData(); OpenWindow(callBackSubMenu, null); });
    }

    internal void ClearTourData()
    {
        // Reloads the array from storage first, so unsaved in-memory changes to other slots are
        // dropped before the cleared array is saved.
        readData = StaticField<SessionManager>.get.GetData("TOUR", ScriptExtensions.Compress.CoderAndCompress) as TOUR_DATA[];
        readData[StaticField<SessionManager>.get.MenuStates.DEF_PlayerCountIndex - 1] = null;
        lastTourData = null;
        StaticField<SessionManager>.get.SetData("TOUR", readData, ScriptExtensions.Compress.CoderAndCompress);
            
    }
    public void NextPage()
    {
        StaticField<Menu_TOUR_TABLE>.get.SendData = lastTourData;
        StaticField<Menu_TOUR_TABLE>.get.OpenWindow(null, null, null);
    }

    internal void SAVE_LAST_DATA()
    {
        // Saves the whole array. lastTourData is saved along with it because it is one of the
        // array's elements.
        StaticField<SessionManager>.get.SetData("TOUR", readData, ScriptExtensions.Compress.CoderAndCompress);
    }
    TOUR_DATA lastTourData;
    TOUR_DATA[] readData;
    public override void OpenWindow(ISubMenu callBack, ISubMenu callForward, object o = null)
    {
        readData = StaticField<SessionManager>.get.GetData("TOUR", ScriptExtensions.Compress.CoderAndCompress) as TOUR_DATA[];
        if (readData == null)
        {
            // The first run creates three empty slots and stores them at once.
            readData = new TOUR_DATA[3];
            SAVE_LAST_DATA();
        }
        lastTourData = readData[StaticField<SessionManager>.get.MenuStates.DEF_PlayerCountIndex - 1];
        // A slot is replaced when it is empty or was made for a different screen player count. For
        // example, index 2 gives slot 1, 3 players and a default total of 6.
        if (lastTourData == null || lastTourData.ScreenPlayerCount != StaticField<SessionManager>.get.MenuStates.DEF_PlayerCountIndex + 1)
        {
            lastTourData = readData[StaticField<SessionManager>.get.MenuStates.DEF_PlayerCountIndex - 1] = new TOUR_DATA()
            {
                ScreenPlayerCount = StaticField<SessionManager>.get.MenuStates.DEF_PlayerCountIndex + 1,
                TourType = TOURTYPE.bestof,
                TotalPlayerCount = PLAYERTARGET[TOURTYPE.bestof][StaticField<SessionManager>.get.MenuStates.DEF_PlayerCountIndex + 1][0]
            };
        }
        NEWGAME_OBJECT.SetActive(!lastTourData.TourWasStart);
        OLDGAME_OBJECT.SetActive(lastTourData.TourWasStart);
        // A null callback keeps the earlier one, which is how CreateNewGame can reopen the window.
        if (callBack != null) callBackSubMenu = callBack;
        // Any non-null o stops here, after loading data and toggling the new and old game views,
        // with no positioning or button rebuild.
        if (o != null) return;
        if (lastTourData.TourWasStart)
        {
            callBackSubMenu.Pos = SubMenuPos.Left;
            Pos = SubMenuPos.Center;
        }
        else
        {
            // The buttons always come from the bestof table, whatever tourType holds.
            var arr = PLAYERTARGET[TOURTYPE.bestof][StaticField<SessionManager>.get.MenuStates.DEF_PlayerCountIndex + 1];
            for (int i = 0; i < PlayerButtons.Length; i++)
            {
                if (i >= arr.Length)
                    PlayerButtons[i].gameObject.SetActive(false);
                else
                {
                    PlayerButtons[i].param[0].GetComponent<Text>().text = arr[i].ToString();
                    PlayerButtons[i].gameObject.SetActive(true);
                    // Copies the index so each click handler keeps its own value instead of the
                    // loop variable's last value.
                    var ind = i;
                    PlayerButtons[i].onClick = () => { SelectPlayersCount(ind); };
                }
            }
            callBackSubMenu.Pos = SubMenuPos.Left;
            Pos = SubMenuPos.Center;
        }

    }
    protected override void _BackAction()
    {
        // Saves before leaving, so changes made while the window was open are kept.
        SAVE_LAST_DATA();
        Pos = SubMenuPos.Right;
        StaticField<Menu_MAINMENU>.get.Pos = SubMenuPos.Center;
    }

}
