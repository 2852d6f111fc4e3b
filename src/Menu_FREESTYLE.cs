/*
 * Drives the freestyle game setup menu, whose choices live in the session's shared MenuStates
 * value. Map changes and each state refresh read MenuStates, change fields and write the whole
 * value back. Refresh also moves player names and dot skins between the name setter and the player
 * list it got through SendData. StartGame turns the stored choices, the players and the resolved
 * map into a SessionData and hands it to the session manager. OpenWindow must run before the
 * refresh, because it is where the player list comes from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


class Menu_FREESTYLE : SubMenu<Menu_FREESTYLE>
{
    public MapSelector mapSelector;
    public PlayerNameSetter playerNameaSetter;
    ActivePlayersSortData activePlayers;
    private ISubMenu callBackMenu;
    

    /// <summary>
    /// Hooks the map selector so that every map change is recorded in the menu states.
    /// </summary>
    void AwakeManual()
    {
        mapSelector.OnMapChanged += OnMapChanged;
    }

    private void OnMapChanged(object sender, EventArgs eventArgs)
    {
        var state = StaticField<SessionManager>.get.MenuStates;
        // No selected map is stored as an empty ID. The whole value is written back so the session
        // keeps the change.
        state.FS_mapUnique = mapSelector.mapSelected == null ? string.Empty : mapSelector.mapSelected.UniqueID;
        StaticField<SessionManager>.get.MenuStates = state;
    }

    protected override void RefrasheStates()
    {
        var resultState = StaticField<SessionManager>.get.MenuStates;

        // Names can only be edited while DEF_PlayerCountIndex is 0.
        playerNameaSetter.interactable = resultState.DEF_PlayerCountIndex==0;
        // The setter is seeded from the player list only on first use. After that, its edited
        // names and skins are the source.
        if (!playerNameaSetter.WasInit)
            playerNameaSetter.SetPlayerNames(activePlayers);
        var data = playerNameaSetter.GetPlayerNames();
        // Values are copied by index, so PlayersList must be at least as long as the setter's
        // arrays.
        for (int i = 0; i < data.Length; i++)
            activePlayers.PlayersList[i].name = data[i];
        var skins = playerNameaSetter.GetSkinsIndex();
        for (int i = 0; i < skins.Length; i++)
            activePlayers.PlayersList[i].dotSkin = skins[i];

        // Pushes the updated list back so the setter shows what was just stored.
        playerNameaSetter.SetPlayerNames(activePlayers);

        if (!mapSelector.wasInit)
            mapSelector.Initialize(resultState.FS_mapUnique);
        // A selected map supplies a cloned bonus set. With no selected map, the target config
        // rebuilds the state instead.
        if (mapSelector.mapSelected != null)
        {
            var mapPar = mapSelector.mapSelected.MapParamsStruct;
            resultState.FSMapBonus = mapPar.mapBonus.CloneBonus();
        }
        else resultState = mapSelector.targetConfig.Refresh(resultState);
        StaticField<SessionManager>.get.MenuStates = resultState;
    }

    public void StartGame()
    {
        Dictionary<string, int> bonuses = null;
        // GetMap fills bonuses through the ref argument.
        var map = mapSelector.GetMap(ref bonuses, StaticField<SessionManager>.get.MenuStates);
        var menuStates = StaticField<SessionManager>.get.MenuStates;
        var playersData = (ActivePlayersSortData)SendData;
        var sessionData = new SessionData()
        {

            PlayerNames = playersData.PlayersList.Select(d => d.name).ToArray(),
            PlayersDotSkin = playersData.PlayersList.Select(d=>d.dotSkin).ToArray(),
            PlayerRotation = menuStates.PLAYERRotate[playersData.PlayersList.Length-1].Select(s=>(byte)s).ToArray(),
            PlayersCount = menuStates.DEF_PlayerCountIndex + 1,
            sessionType = SessionType.FreeStyle,
            gameType = GameType.DotsBox,
            TimeChallangeDiff = StaticField<SessionManager>.get.MenuStates.FS_Difficul,
            map = map,
            bonuses = bonuses,
            allowLost = map.editorData == null ? true : map.editorData.EnableLost,
            DotsCount = map.editorData == null ? -1 : map.editorData.DotCount,
            precacheGrid = map.editorData==null ? null : map.editorData.DotType == null ? null : map.editorData.DotType.To2DArray()
        }

        ;
        StaticField<SessionManager>.get.InitializeLevel(sessionData);
        // Closes the menu once the level has been handed to the session.
        StaticField<MenuManager>.get.isOpen = false;
    }
    public override void OpenWindow(ISubMenu callBack, ISubMenu callForward, object o = null)
    {
        callBackMenu = callBack;
        // The cast fails with an exception if SendData is not an ActivePlayersSortData.
        activePlayers = (ActivePlayersSortData)SendData;
        callBackMenu.Pos = SubMenuPos.Left;
        Pos = SubMenuPos.Center;
    }
    protected override void _BackAction()
    {
        // When the map select submenu is open, back only closes that submenu and leaves this one
        // in place.
        if (StaticField<Menu_MAPSELECT>.get.nowOpen)
        {
            StaticField<Menu_MAPSELECT>.get.BackAction();
            return;
        }
        Pos = SubMenuPos.Right;
        StaticField<Menu_MAINMENU>.get.Pos = SubMenuPos.Center;
        // Slides this menu right and the main menu back to center. The menu banner is shown only
        // if the map editor had been opened.
        if (StaticField<Menu_MAPEDIT>.get.WasOpen)
            StaticField<AdsManager>.get.ShowMenuBanner();
    }

}
