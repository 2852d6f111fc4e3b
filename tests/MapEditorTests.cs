/*
 * Exercises the free-style map list and the map editor: OpenMaps goes from the main menu to the
 * map list, Plus taps the slot just past the last loaded map, which makes a map and opens its
 * parameters window, and each Back closes the current menu, so Plus then two Backs returns to the
 * list. Edits are made by touches at screen points computed from the editor's camera for a cell,
 * and results are read from the edited Map, the list's names, the Maps folder, or the loaded maps
 * after Restart.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class MapEditorTests : Game
{
	// A finger on the map list, down on the first map slot (where its item stands, e.g. "1") or object, through the others.
	static void OnList(params string[] at)
	{
		// The first name is where the finger goes down and the rest are passed in order; a name
		// starting with a digit is a list slot under items. For example, OnList("2", "1") sends
		// "touch Menu_MAPSELECT.SelectRectOnDown Menu_MAPSELECT.items.2 Menu_MAPSELECT.items.1".
		Host.Command("touch Menu_MAPSELECT.SelectRectOnDown " + string.Join(" ", at.Select(a => "Menu_MAPSELECT." + (char.IsDigit(a[0]) ? "items." : "") + a)));
	}

	// Cell x, y of the editor's board.
	static Vector2 Cell(int x, int y)
	{
		var world = Menu_MAPEDIT.get.mapWorldGenerator;
		// The cell's world position goes through the editor game's camera to a screen point, so
		// the touch lands on that cell at any board size.
		return world.TargetGame.gameCamera.WorldToScreenPoint(world.GetGridWorldPos(new VectorI(x, y)));
	}

	static void Tap(ButtonOverride b)
	{
		EventSystem.Tap(b.button.gameObject);
		Host.Frames(30);
	}

	static void Back()
	{
		Host.Press("MenuManager.CloseCurrent");
		Host.Frames(30);
	}

	static void OpenMaps()
	{
		Host.Press("Menu_MAINMENU.AdventureFreeStyle");
		Host.Frames(60);
		Tap(Menu_FREESTYLE.get.mapSelector.buttonOverride);
	}

	// "+" makes a map and opens it in the editor with its parameters window.
	static void Plus()
	{
		// Slot 0 is the random map and maps fill slots 1 to Count, so Count + 1 is the "+" slot;
		// with two maps loaded this taps "3".
		OnList((MapDataManager.get.loadedMaps.Count + 1).ToString());
		Host.Frames(30);
	}

	static Map Edited { get { return Menu_MAPEDIT.get.m_map; } }

	static void Tool(Menu_MAPEDIT.EditMode mode)
	{
		// The tool's button is taken from buttSelector at the index that FlagToInt gives for the
		// mode.
		Tap(Menu_MAPEDIT.get.buttSelector.buttons[mode.FlagToInt()]);
	}

	[Fact]
	public void PlusMakesAMapThatIsSavedAndLoadedAgain()
	{
		OpenMaps();
		Plus();
		Assert.Same(Menu_MAPPARAMS.get, MenuManager.get.currentMenuState);
		// Index 0 of the size drop-down shows 5x5 (see SizesAboveTenAreLockedUntilBought); index 2
		// gives the width of 7 checked after Back.
		Host.Choose("Menu_MAPPARAMS.DropDown_Size", 2);
		Back();
		Assert.Equal(7, Edited.CellsWidth);
		// A touch with the tool the editor starts with turns cell 3,3 off for dots, which is
		// checked again on the reloaded map.
		Host.Touch(Menu_MAPEDIT.get.onDownHandler.gameObject, Cell(3, 3));
		Menu_MAPEDIT.get.inputMapName.input.text = "Ring";
		Back();
		// Leaving the editor writes the map into the Maps folder under the name typed into the
		// input.
		Assert.True(File.Exists(Path.Combine(Folder, "Maps", "Ring.map")));
		Restart();
		var map = MapDataManager.get.loadedMaps.Single();
		Assert.Equal("Ring", map.DysplayName);
		Assert.Equal(7, map.CellsHeight);
		Assert.False(map.Cells[3, 3].AllowDots);
		Assert.NotEmpty(map.m_screenBytes);
	}

	static void NewMap()
	{
		Plus();
		Back();
		Back();
	}

	static string[] Names { get { return MapDataManager.get.loadedMaps.Select(m => m.DysplayName).ToArray(); } }

	[Fact]
	public void TheListSelectsReordersCopiesAndDeletes()
	{
		OpenMaps();
		NewMap();
		Menu_MAPSELECT.get.currentSelected.DysplayName = "A";
		NewMap();
		OnList("1");
		Assert.Equal("A", Menu_MAPSELECT.get.currentSelected.DysplayName);
		// Slot 1 holds "A" and slot 2 the newer map; dragging from slot 2 onto slot 1 puts the
		// newer map first.
		OnList("2", "1");
		Assert.Equal(new[] { "New Map", "A" }, Names);
		// Going down on slot 1 and passing over the duplicate button copies that map, giving three
		// entries with "A" last.
		OnList("1", "DublicateOnDown");
		Assert.Equal(new[] { "New Map", "New Map", "A" }, Names);
		// The texts are shown so that the check for A's name after the delete would find it if it
		// were still displayed.
		Host.Press("Menu_MAPSELECT.ShowHideText");
		OnList("3", "DeleteOnDown");
		Assert.Contains("Do you want to Delete A ?", Host.Screen());
		WindowsManager.get.ConformWindow.Conform();
		Host.Frames(2);
		Assert.Equal(new[] { "New Map", "New Map" }, Names);
		// the deleted map's slot is the "+": its texts are gone
		Assert.DoesNotContain("MapName: A" + System.Environment.NewLine, Host.Screen());
		// Two files remain for the two maps, so the deleted map's file is removed as well.
		Assert.Equal(2, Directory.GetFiles(Path.Combine(Folder, "Maps")).Length);
	}

	[Fact]
	public void RandomSlotHideTextsAndPages()
	{
		OpenMaps();
		for (int i = 0; i < 15; i++)
			NewMap();
		var items = Menu_MAPSELECT.get.GetComponentsInChildren<MapPage_Item>();
		// items[1] is the first map's slot, since items[0] is the random slot; map names start
		// hidden and the text button shows them.
		Assert.False(items[1].Text_MapName.gameObject.activeSelf);
		Host.Press("Menu_MAPSELECT.ShowHideText");
		Assert.True(items[1].Text_MapName.gameObject.activeSelf);
		// a page holds the random map slot and 15 maps: the 16th map's "+" is on the next page
		Host.Press("Menu_MAPSELECT.PageRight_DO");
		OnList("1");
		Host.Frames(30);
		Assert.Same(Menu_MAPPARAMS.get, MenuManager.get.currentMenuState);
		Back();
		Back();
		// Fifteen maps plus the one made through the second page's "+" give 16.
		Assert.Equal(16, MapDataManager.get.loadedMaps.Count);
		// The random slot closes the list, leaves no map selected and shows MAPS on the selector's
		// tile.
		OnList("0");
		Host.Frames(30);
		Assert.False(Menu_MAPSELECT.get.nowOpen);
		Assert.Null(Menu_FREESTYLE.get.mapSelector.mapSelected);
		Assert.Contains("mapSelector.TILE: MAPS", Host.Screen());
	}

	[Fact]
	public void ALockedMapAsksForItsPassword()
	{
		OpenMaps();
		NewMap();
		// The lock holds "1234" serialized with CoderAndCompress; the wrong entry "12" leaves the
		// editor closed and "1234" opens it.
		Menu_MAPSELECT.get.currentSelected.Lock = "1234".SERIALIZE_SINGLE(ScriptExtensions.Compress.CoderAndCompress);
		Menu_MAPSELECT.get.BackAction();
		Host.Frames(30);
		Menu_FREESTYLE.get.mapSelector.OpenEnitor();
		Host.Frames(2);
		WindowsManager.get.PasswordWindow.inputs[0].text = "12";
		WindowsManager.get.PasswordWindow.Conform();
		Host.Frames(2);
		Assert.NotSame(Menu_MAPEDIT.get, MenuManager.get.currentMenuState);
		Menu_FREESTYLE.get.mapSelector.OpenEnitor();
		Host.Frames(2);
		WindowsManager.get.PasswordWindow.inputs[0].text = "1234";
		WindowsManager.get.PasswordWindow.Conform();
		Host.Frames(30);
		Assert.Same(Menu_MAPEDIT.get, MenuManager.get.currentMenuState);
	}

	static void Editor()
	{
		OpenMaps();
		Plus();
		Back();
	}

	/// <summary>
	/// Picks the tool, sets the item index in the add selector, then touches the cell once.
	/// </summary>
	static void Use(Menu_MAPEDIT.EditMode mode, int item, int x, int y)
	{
		Tool(mode);
		Menu_MAPEDIT.get.addSelector.SetItemIndex(item);
		Host.Touch(Menu_MAPEDIT.get.onDownHandler.gameObject, Cell(x, y));
	}

	static string[] Sprites(int x, int y, int layer)
	{
		// Names of the cell's sprites on one layer, resolved through the edited map.
		return Edited.Cells[x, y].SP.Where(s => s.SpriteAllign == layer).Select(s => s.ApproxyIDToName(Edited)).ToArray();
	}

	[Fact]
	public void ToolsPaintEraseWaterAndMove()
	{
		Editor();
		// Paint item 1 puts W2 on layer 0 and turns the cell off for dots; Erase removes it and
		// turns dots back on.
		Use(Menu_MAPEDIT.EditMode.Paint, 1, 2, 2);
		Assert.Equal(new[] { "W2" }, Sprites(2, 2, 0));
		Assert.False(Edited.Cells[2, 2].AllowDots);
		Use(Menu_MAPEDIT.EditMode.Erase, 0, 2, 2);
		Assert.Empty(Sprites(2, 2, 0));
		Assert.True(Edited.Cells[2, 2].AllowDots);
		Use(Menu_MAPEDIT.EditMode.Bg, 2, 1, 2);
		Assert.Equal(new[] { "WATER1" }, Sprites(1, 2, 2));
		// A second touch with the Bg tool on the same cell still leaves one layer-2 sprite, now
		// with Direction 1.
		Host.Touch(Menu_MAPEDIT.get.onDownHandler.gameObject, Cell(1, 2));
		Assert.Equal(1, Edited.Cells[1, 2].SP.Single(s => s.SpriteAllign == 2).Direction);
		Use(Menu_MAPEDIT.EditMode.Dynamic, 1, 3, 3);
		Assert.Equal(new[] { "MOVE1" }, Sprites(3, 3, 3));
		// Undo removes the MOVE1 sprite placed by the Dynamic tool and Redo puts it back.
		Host.Press("Menu_MAPEDIT.Undo");
		Assert.Empty(Sprites(3, 3, 3));
		Host.Press("Menu_MAPEDIT.Redo");
		Assert.Equal(new[] { "MOVE1" }, Sprites(3, 3, 3));
	}

	[Fact]
	public void GoalMarkersAndSpawners()
	{
		Editor();
		// a new map plays for score and has no goal marks: the Goal tool stays off
		Tool(Menu_MAPEDIT.EditMode.Goal);
		Assert.Equal(Menu_MAPEDIT.EditMode.Paint, Menu_MAPEDIT.get.mode);
		Host.Press("Menu_MAPEDIT.OpenMapParamWindow");
		Host.Frames(30);
		// Goal option 3 sets the first goal to Destroy, and then the Goal tool marks cells with a
		// destroy type and a nonzero count.
		Host.Choose("Menu_MAPPARAMS.DropDown_Goal", 3);
		Back();
		Assert.Equal(GoalType.Destroy, Edited.MapParamsStruct.goal[0]);
		Use(Menu_MAPEDIT.EditMode.Goal, 0, 2, 2);
		Assert.Equal(15, Edited.Cells[2, 2].MissionDestroyType);
		Assert.NotEqual(0, Edited.Cells[2, 2].MissionDestroyCount);
		// a tap on a spawner switches it, a drag along the edge moves it
		Tool(Menu_MAPEDIT.EditMode.Spawn);
		// Spawner 0 of edge cell 0,4 starts disabled; a tap enables it, and a drag from 0,4 to 0,3
		// moves it onto the neighbouring cell.
		Assert.True(Edited.Cells[0, 4].DisableGenerate(0));
		Host.Touch(Menu_MAPEDIT.get.onDownHandler.gameObject, Cell(0, 4));
		Assert.False(Edited.Cells[0, 4].DisableGenerate(0));
		Host.Touch(Menu_MAPEDIT.get.onDownHandler.gameObject, Cell(0, 4), Cell(0, 3));
		Assert.False(Edited.Cells[0, 4].GenerateIncludeDisable(0));
		Assert.True(Edited.Cells[0, 3].GenerateIncludeDisable(0));
	}

	[Fact]
	public void UndoKeepsThirtySteps()
	{
		Editor();
		// Thirty-five records are made, but counting Undo presses until the button turns off gives
		// only thirty.
		for (int i = 0; i < 35; i++)
			Menu_MAPEDIT.get.RecordUndo();
		int steps = 0;
		for (; Menu_MAPEDIT.get.ButtonUndo.interactable; steps++)
			Host.Press("Menu_MAPEDIT.Undo");
		Assert.Equal(30, steps);
	}

	[Fact]
	public void SizesAboveTenAreLockedUntilBought()
	{
		OpenMaps();
		Plus();
		// A new map's size drop-down starts at 5x5, out of six options.
		Assert.Contains("DropDown_Size: [5x5] of 6", Host.Screen());
		Back();
		Back();
		// The width is set past ten directly on the map, so opening it in the editor shows a
		// message window and the editor stays closed.
		Menu_MAPSELECT.get.currentSelected.CellsWidth = 12;
		Menu_MAPSELECT.get.BackAction();
		Host.Frames(30);
		Menu_FREESTYLE.get.mapSelector.OpenEnitor();
		Host.Frames(2);
		Assert.Contains("window: MessageWindow", Host.Screen());
		Assert.NotSame(Menu_MAPEDIT.get, MenuManager.get.currentMenuState);
	}

	[Fact]
	public void ASavedMapIsPlayedInFreeStyle()
	{
		OpenMaps();
		Plus();
		Host.Choose("Menu_MAPPARAMS.DropDown_Size", 2);
		Back();
		Host.Touch(Menu_MAPEDIT.get.onDownHandler.gameObject, Cell(3, 3));
		Back();
		Restart();
		OpenMaps();
		OnList("1");
		Menu_MAPSELECT.get.BackAction();
		Host.Frames(30);
		Host.Press("Menu_FREESTYLE.StartGame");
		var game = (GameDotsBox)GameManager.get.currentGame.Single();
		Host.Frames(100);
		Assert.Equal(7, game.map.CellsWidth);
		Assert.False(game.map.Cells[3, 3].AllowDots);
		// Cell 3,3 was painted before saving, so after Restart the played board has no dot there
		// while 2,2 has one.
		Assert.Null(game.GRID(3, 3));
		Assert.NotNull(game.GRID(2, 2));
	}

	[Fact]
	public void ACleaningMapIsListedAfterARestartAndPlayed()
	{
		OpenMaps();
		Plus();
		// Goal option 4 is Cleaning; the list's goal sprite and the started game both keep it
		// after Restart.
		Host.Choose("Menu_MAPPARAMS.DropDown_Goal", 4);
		Back();
		Back();
		Assert.Equal(GoalType.Cleaning, MapDataManager.get.loadedMaps.Single().MapParamsStruct.goal[0]);
		Restart();
		OpenMaps();
		Assert.Contains("open: Menu_MAPSELECT", Host.Screen());
		Assert.Equal("GOAL_CLEANING", Menu_MAPSELECT.get.GetComponentsInChildren<MapPage_Item>()[1].mapGoalsSprite.sprite.name);
		OnList("1");
		Menu_MAPSELECT.get.BackAction();
		Host.Frames(30);
		Host.Press("Menu_FREESTYLE.StartGame");
		Host.Press("ReadyDisplay.AnimationComplete");
		Host.Frames(100);
		Assert.Equal(GoalType.Cleaning, GameManager.get.currentGame.Single().map.MapParamsStruct.goal[0]);
		Assert.False(DebugManager.ERROR);
	}

	[Fact]
	public void ASavedMapIsPlayedInATournamentRound()
	{
		OpenMaps();
		NewMap();
		Menu_MAPSELECT.get.BackAction();
		Back();
		// Index 1 is "2 PLAYERS" in the player-count list checked in MainMenuTests.
		Host.Choose("Menu_MAINMENU.DropMultyPlayer", 1);
		Host.Press("Menu_MAINMENU.AdventureFreeTournament");
		Host.Press("Menu_2PLAYERS_SpleetScreen.Continue");
		Host.Frames(100);
		Host.Command("tap Menu_TOUR_TYPE.PlayerButtons.0");
		Back();
		Host.Press("Menu_TOUR_TYPE.NextPage");
		Host.Frames(30);
		var table = Menu_TOUR_TABLE.get;
		// For stages 0 and 1, StartGame shows a message about the next stage's map; it is closed,
		// and the saved map in slot 1 is chosen for the stage's first round.
		for (int stage = 0; stage < 2; stage++)
		{
			// the table asks for the next stage's map and turns to it
			table.StartGame();
			WindowsManager.get.MessageWindow.Close();
			Host.Frames(30);
			Host.Command("tap Menu_TOUR_TABLE.STAGES." + stage + ".Rounds.0.OnDownMAP");
			Host.Frames(30);
			Tap(table.mapSelector.buttonOverride);
			OnList("1");
			Menu_MAPSELECT.get.BackAction();
			Host.Frames(30);
			Back();
		}
		// the first start turns the table back to the first round, the second starts it
		table.StartGame();
		table.StartGame();
		Host.Frames(30);
		// The game started in the round runs the saved map, matched by UniqueID.
		Assert.Equal(MapDataManager.get.loadedMaps[0].UniqueID, ((GameDotsBox)GameManager.get.currentGame[0]).map.UniqueID);
	}

	// A saved map with a time goal, played to its end: with no line, then with a line.
	static int PlayTimeGoal(bool line)
	{
		Host.Press("Menu_FREESTYLE.StartGame");
		Host.Frames(100);
		var game = (GameDotsBox)GameManager.get.currentGame.Single();
		if (line)
		{
			// One line of the game's minimum length is dragged; 1600 frames then let the time goal
			// end, and the game counts as won either way.
			Host.Drag(Lines(game, game.MIN_LINE_LENGTH, true).First().Select(c => Host.Cell(c.x, c.y)).ToArray());
			Host.Frames(60);
		}
		Host.Frames(1600);
		Assert.True(game.m_Win);
		int score = (int)game.uimanager.memoryScore.Get();
		// Closing the levels returns to free style, so a second call can press StartGame again.
		Host.Press("SessionManager.EscapeCloseLevels");
		Host.Frames(60);
		return score;
	}

	[Fact]
	public void ABetterRecordOfASavedMapIsSavedAndAnotherGoalStartsItsOwn()
	{
		OpenMaps();
		Plus();
		Host.Choose("Menu_MAPPARAMS.DropDown_Size", 2);
		// Goal option 1 is a time goal, whose record is read back with the map's first goal value.
		Host.Choose("Menu_MAPPARAMS.DropDown_Goal", 1);
		Back();
		Back();
		Menu_MAPSELECT.get.BackAction();
		Host.Frames(30);
		// The play without a line scores 0; the play with a line scores more, and that score is
		// the kept best after Restart.
		Assert.Equal(0, PlayTimeGoal(false));
		int score = PlayTimeGoal(true);
		Assert.True(score > 0);
		Restart();
		var map = MapDataManager.get.loadedMaps.Single();
		var win = map.MapWinData;
		Assert.Equal(score, (int)win.GetWinSegment(GoalType.Time, map.MapParamsStruct.goalValue[0]).BestValue);
		// a record for another goal type replaces the time records, keys and all
		Assert.True(win.SetWinSegment(GoalType.Score, 50, new MapWinSegment(true) { PlayerName = "Ann" }));
		Assert.Equal("Ann", win.GetWinSegment(GoalType.Score, 50).PlayerName);
		// After the score record is set, the time record reads back as -1.
		Assert.Equal(-1, (int)win.GetWinSegment(GoalType.Time, map.MapParamsStruct.goalValue[0]).BestValue);
	}

	[Fact]
	public void AMapAskedLargerThanSixteenIsCappedWithItsDotsInside()
	{
		// A 20 by 19 request becomes 16 by 16, and 14 × 14 = 196 of the 256 cells allow dots.
		var map = MapDataManager.get.mapGenerator.GenerateMap(new MapCreateParams { Width = 20, Height = 19, goal = new[] { GoalType.Score }, goalValue = new[] { 50 }, diffucult = Difficult.Normal });
		Assert.Equal(16, map.CellsWidth);
		Assert.Equal(16, map.CellsHeight);
		Assert.Equal(14 * 14, map.Cells.Cast<MapCell>().Count(c => c.AllowDots));
	}

	[Fact]
	public void ADifficultyWithoutDotTypesComparesAndClones()
	{
		// A default difficulty equals its clone, but not the first time-challenge difficulty.
		var copy = (DifficultStruct)new DifficultStruct().Clone();
		Assert.True(new DifficultStruct().Equals(copy));
		Assert.False(new DifficultStruct().Equals(GameManager.get.TimeChallangeDifficults[0]));
	}
}
