/*
 * Configures and launches a single-player time challenge. RefrasheStates first fills the controls
 * once from SessionManager.MenuStates. It then writes the current selections back and fills the
 * leaderboard rows with records matching the chosen difficulty, size and goal. StartGame builds a
 * map from those settings with five bonus counters zeroed, wraps it in SessionData and starts the
 * level. Back returns to the main menu, and shows the menu banner if a game was started.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

internal class Menu_TIMECHALLANGE : SubMenu<Menu_TIMECHALLANGE>
{
    #region TIMECHALLANGE

    public DropDownOverride DropDown_Difficul;
    public DropDownOverride DropDown_Size;
    public DropDownOverride DropDown_Goal;
    public GameObject[] LEADERBOADRD;
    public InpuFieldOverride Input_Name;
    bool wasStart;

    protected override void RefrasheStates()
    {
        var sessionStruct = SessionManager.get.MenuStates;
        if (!DropDown_Difficul.wasInit)
        {
            DropDown_Difficul.SetDropList(new[]{ TextManager.get.EASY, TextManager.get.NORMAL , TextManager.get.HARD}, null);
            // The enum is cast both to and from the index, which assumes the EASY, NORMAL, HARD
            // order lines up with the Difficult values.
            DropDown_Difficul.SetValueIndex((int)sessionStruct.TC_Difficul);
        }
        if (!DropDown_Size.wasInit)
        {
            DropDown_Size.SetValueIndex(sessionStruct.TC_SizeIndex);
        }
        if (!DropDown_Goal.wasInit)
        {
            // The goal option is selected by matching its text to the stored number.
            DropDown_Goal.SetVauleByContent(sessionStruct.TC_Goal.ToString());
        }
        if (!Input_Name.wasInit)
        {
            Input_Name.SetText(sessionStruct.PLAYER_Names[0]);
        }

        sessionStruct.TC_Difficul = (Difficult)DropDown_Difficul.dropDown.value;
        sessionStruct.TC_SizeIndex = DropDown_Size.dropDown.value;
        // int.Parse throws if the selected goal text is not an integer.
        sessionStruct.TC_Goal = int.Parse(DropDown_Goal.GetStringValue());
        // The checked name is stored and also written back into the input, so the field shows what
        // was saved.
        sessionStruct.PLAYER_Names[0] = sessionStruct.CheckPlayerName( Input_Name.input.text , 0);
        Input_Name.SetText(sessionStruct.PLAYER_Names[0]);
        SessionManager.get.MenuStates = sessionStruct;

        // Records are grouped by difficulty, goal and the size option's parts 0 and 1 around 'x'.
        var sessions = SessionManager.get.GetGroupTimeChallangeRecord(GameType.DotsBox, sessionStruct.TC_Difficul, DropDown_Size.GetParsteInt(sessionStruct.TC_SizeIndex, 'x', 0), DropDown_Size.GetParsteInt(sessionStruct.TC_SizeIndex, 'x', 1), sessionStruct.TC_Goal);
        for (int i = 0; i < LEADERBOADRD.Length; i++)
        {
            // Every row stays active. Rows beyond the number of records show dashes, and an empty
            // player name shows "Player".
            if (i >= sessions.Length)
            {
                LEADERBOADRD[i].gameObject.SetActiveFix(true,true);
                LEADERBOADRD[i].transform.GetChild(0).GetComponent<Text>().text = "-";
                LEADERBOADRD[i].transform.GetChild(1).GetComponent<Text>().text = "-";
            }
            else
            {
                LEADERBOADRD[i].gameObject.SetActiveFix(true,true);
                LEADERBOADRD[i].transform.GetChild(0).GetComponent<Text>().text = string.IsNullOrEmpty(sessions[i].PlayerName) ? "Player" : sessions[i].PlayerName;
                // The time is truncated to a whole number before formatting, so fractions of a
                // second are dropped.
                LEADERBOADRD[i].transform.GetChild(1).GetComponent<Text>().text = TextManager.get.FloatToTime((int) sessions[i].m_Time);
            }
        }
    }

    public void StartGame()
    {
        var sessionStruct = SessionManager.get.MenuStates;

        wasStart = true;
        // Only part 0 of the size is used, and for both width and height, so the generated map is
        // square.
        int sizeValue = DropDown_Size.GetParsteInt(sessionStruct.TC_SizeIndex, 'x', 0);
        int goalValue = sessionStruct.TC_Goal;
        Difficult diff = sessionStruct.TC_Difficul;
        var mapGenerator = MapDataManager.get.mapGenerator;
        var generateMap = mapGenerator.GenerateMap(new MapCreateParams() { Width = sizeValue, Height = sizeValue, goal = new GoalType[1], goalValue = new int[1] { goalValue }, diffucult = diff, MapSkinName = "TIME_electric" }, null, 2);


        // Each bonus is read into a local, its CurrentValue is zeroed and it is stored back.
        // mapBonus and msp are then assigned back in turn, so the change reaches generateMap even
        // where these are copies.
        var msp = generateMap.MapParamsStruct;
        var mapBonus = msp.mapBonus;
        var bonus = mapBonus.list["TO_BRICK"];
        bonus.CurrentValue = 0;
        mapBonus.list["TO_BRICK"] = bonus;

        bonus = mapBonus.list["TO_MULTY"];
        bonus.CurrentValue = 0;
        mapBonus.list["TO_MULTY"] = bonus;

        bonus = mapBonus.list["TO_ITEM"];
        bonus.CurrentValue = 0;
        mapBonus.list["TO_ITEM"] = bonus;

        bonus = mapBonus.list["BLAST_SHAPE"];
        bonus.CurrentValue = 0;
        mapBonus.list["BLAST_SHAPE"] = bonus;

        bonus = mapBonus.list["RAGE"];
        bonus.CurrentValue = 0;
        mapBonus.list["RAGE"] = bonus;

        msp.mapBonus = mapBonus;
        generateMap.MapParamsStruct = msp;

        // A single player with dot skin 2, and a lost game is allowed.
        var sessionData = new SessionData()
        {
            PlayerNames = new[] { sessionStruct.PLAYER_Names[0] },
            PlayersDotSkin = new[] { 2 },
            PlayerRotation = new byte[1],
            PlayersCount = 1,
            sessionType = SessionType.TimeChallange,
            gameType = GameType.DotsBox,
            TimeChallangeDiff = SessionManager.get.MenuStates.TC_Difficul,
            map = generateMap,
            allowLost = true,
        };

        SessionManager.get.InitializeLevel(sessionData);
        MenuManager.get.isOpen = false;
    }

    protected override void _BackAction()
    {
        // The banner is requested only if a game was started from this panel since the last Back;
        // the flag is then cleared.
        if (wasStart)
            AdsManager.get.IgnoreDauys_ShowMenuBanner();
        wasStart = false;
        // This panel slides off to the right while the main menu is centred again.
        Pos = SubMenuPos.Right;
        MenuManager.get.SubMenus.First(s => s is Menu_MAINMENU).Pos = SubMenuPos.Center;
    }
    #endregion
}
