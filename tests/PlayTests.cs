using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayTests : Game
{
	public PlayTests()
	{
		// Any warning or error in the log fails the test.
		Application.logMessageReceived += (m, s, t) => Assert.True(t == LogType.Log, m);
	}

	// Free style for one player from the main menu, with the goal of that drop-down index; the start animation ends.
	static GameDotsBox Play(int goal = 0, System.Action<Map> edit = null, bool hard = false)
	{
		Host.Press("Menu_MAINMENU.AdventureFreeStyle");
		// The drop-down index is the goal's GoalType value.
		Host.Choose("MapConfig.DropDown_Goal", goal);
		if (hard)
			Host.Choose("MapConfig.DropDown_Difficul", 2);
		if (edit != null)
		{
			Dictionary<string, int> bonuses = null;
			var selector = Menu_FREESTYLE.get.mapSelector;
			// The map is built and selected now, so the edit reaches the game that starts.
			edit(selector.mapSelected = selector.GetMap(ref bonuses, SessionManager.get.MenuStates));
		}
		Host.Press("Menu_FREESTYLE.StartGame");
		Host.Frames(100);
		return (GameDotsBox)GameManager.get.currentGame.Single();
	}

	// A level whose board has a line of n across and up or down (a new board while it has none).
	GameDotsBox PlayWithLine(int n)
	{
		var game = Play();
		// After ten restarts the last board is returned even without a line, and Line then gives
		// null.
		for (int i = 0; i < 10 && Line(game, n) == null; i++)
		{
			Restart();
			game = Play();
		}
		return game;
	}

	static UIDotsBox UI { get { return (UIDotsBox)GameManager.get.currentGame[0].uimanager; } }

	// n neighbouring dots of one colour, across and up or down.
	static VectorI[] Line(GameDotsBox g, int n, bool diagonal = false)
	{
		return Lines(g, n, diagonal).FirstOrDefault();
	}

	static void Drag(params VectorI[] cells)
	{
		Host.Drag(cells.Select(c => Host.Cell(c.x, c.y)).ToArray());
		Host.Frames(60);
	}

	static bool Full(GameDotsBox g)
	{
		// Cells that take no dots count as full.
		return Cells(g).All(c => !g.map.Cells[c.x, c.y].AllowDots || g.GRID(c) != null);
	}

	[Fact]
	public void FreeStyleStartsALevel()
	{
		var game = Play();
		Assert.False(MenuManager.get.isOpen);
		Assert.Equal(6, game.map.CellsWidth);
		Assert.NotNull(game.GRID(3, 3));
		// every dot cell holds a dot of the difficulty's types, and the start guarantees a line
		Assert.True(Full(game));
		Assert.Equal(new[] { "RED", "GREEN", "BLUE", "YELLOW", "PURPLE" }, game.currentDotInfo.Values.Select(d => d.Name));
		Assert.NotNull(Line(game, game.MIN_LINE_LENGTH, diagonal: true));
	}

	[Fact]
	public void ADragAcrossOneColourBlastsScoresAndRefills()
	{
		var game = PlayWithLine(3);
		var line = Line(game, 3);
		var dot = game.GRID(line[0]);
		Drag(line);
		// Three dots score 9 and cost one move.
		Assert.Equal(9, UI.memoryScore.Get());
		Assert.Equal(1, UI.Moves);
		Assert.True(dot.WasDestroy);
		Assert.True(Full(game));
	}

	[Fact]
	public void AShortOrBackedUpLineDoesNotBlast()
	{
		var game = PlayWithLine(3);
		// A line of four is preferred, because only a line that long can be backed up.
		var line = Line(game, 4) ?? Line(game, 3);
		var dots = line.Select(game.GRID).ToArray();
		Drag(line[0], line[1]);
		// the finger held on an earlier dot takes the line back to it
		if (line.Length == 4)
			Drag(new[] { line[0], line[1], line[2] }.Concat(Enumerable.Repeat(line[1], 25)).ToArray());
		Assert.Equal(0, UI.memoryScore.Get());
		Assert.Equal(0, UI.Moves);
		// The same dots stand in the same cells, so nothing was blasted.
		Assert.Equal(dots, line.Select(game.GRID));
	}

	[Fact]
	public void ATimeGoalEndsInTheWinWindowAndBackToTheMenu()
	{
		Play(1);
		Host.Frames(1600);
		Assert.True(SessionManager.get.GameOver);
		var screen = Host.Screen();
		Assert.Contains("window: WIN", screen);
		Assert.Contains("WIN_F.GoalText: GOAL TIME-OUT : 30", screen);
		Assert.Contains("WIN_F.MapOnlySize: 6x6", screen);
		Host.Press("SessionManager.EscapeCloseLevels");
		Host.Frames(60);
		Assert.Empty(GameManager.get.currentGame);
		Assert.True(MenuManager.get.isOpen);
		Assert.Same(Menu_FREESTYLE.get, MenuManager.get.currentMenuState);
	}

	// Two columns of two dot cells under their spawners: no line can ever be drawn.
	static void NoMoves(Map map)
	{
		// Only interior cells change; with a height of 8 the dot cells are x = 1 or 3 and y = 5 or
		// 6.
		for (int x = 1; x < map.CellsWidth - 1; x++)
			for (int y = 1; y < map.CellsHeight - 1; y++)
				map.Cells[x, y].AllowDots = (x == 1 || x == 3) && y >= map.CellsHeight - 3;
	}

	[Fact]
	public void AnEasyGameShowsItsFiveHealthDots()
	{
		Host.Press("Menu_MAINMENU.AdventureFreeStyle");
		Host.Choose("MapConfig.DropDown_Difficul", 0);
		Host.Press("Menu_FREESTYLE.StartGame");
		Host.Frames(100);
		Assert.Equal(5, UI.Health);
		Assert.Equal(5, UI.HealthBar.dots.Count(d => d.activeSelf));
	}

	[Fact]
	public void WithoutMovesTheCountdownCostsHealthUntilTheAgainWindow()
	{
		var game = Play(0, NoMoves);
		// The default difficulty starts with 3 health.
		Assert.Equal(3, UI.Health);
		Host.Frames(400);
		Assert.Equal(2, UI.Health);
		Assert.Equal(10, UI.Moves);
		Host.Frames(1000);
		Assert.True(game.LOST);
		Assert.True(WindowsManager.get.AGAIN.gameObject.activeSelf);
		// Playing again brings health back to 3 and clears the lost state.
		Host.Press("WINDOW_AGAIN.OnRestart");
		Host.Frames(10);
		Assert.False(WindowsManager.get.AGAIN.gameObject.activeSelf);
		Assert.False(game.LOST);
		Assert.Equal(3, UI.Health);
		Host.Frames(1400);
		Host.Press("WINDOW_AGAIN.OnClear");
		Host.Frames(60);
		Assert.Empty(GameManager.get.currentGame);
		Assert.True(MenuManager.get.isOpen);
	}

	[Fact]
	public void BombsAndRotationsUseTheirCounts()
	{
		var game = Play();
		// a bomb dragged from its button onto the board blasts a cross of dots, then recharges
		var dots = new[] { game.GRID(2, 2), game.GRID(2, 3), game.GRID(3, 2) }.Where(d => d != null).ToArray();
		Host.Touch(UI.BombLeftDragger.onDown.gameObject, new Vector2(540, 100), Host.Cell(2, 2));
		// A bomb counts as 3 moves.
		Assert.Equal(3, UI.Moves);
		Assert.All(dots, d => Assert.True(d.WasDestroy));
		Assert.False(UI.ButtonDestroyLeft_Allow);
		Host.Frames(20 * 50 + 10);
		Assert.True(UI.ButtonDestroyLeft_Allow);
		// one turn each way: the board's cells turn with it
		var corner = game.GRID(1, 1);
		Host.Press("UIDotsBox.SendRotateLeft");
		Assert.Equal(3, game.map.MapRotation);
		// A left turn sets rotation 3 and moves cell (1, 1) to (height - 2, 1).
		Assert.Same(corner, game.GRID(game.height - 2, 1));
		// The count shows "0" after one use, so the second left press below changes nothing.
		Assert.Equal("0", UI.ButtonRotateLeft.texts[0].text);
		Host.Frames(30);
		Host.Press("UIDotsBox.SendRotateLeft");
		Assert.Equal(3, game.map.MapRotation);
		Host.Press("UIDotsBox.SendRotateRight");
		Assert.Equal(0, game.map.MapRotation);
		Assert.Equal("0", UI.ButtonRotateRight.texts[0].text);
	}

	[Fact]
	public void MoveDotsOfTheMapStandOnTheBoardFallAndOnlyTheDestructibleOneBlasts()
	{
		var game = Play(0, map =>
		{
			map.Cells[2, 2].AddSprite(map, 2, 2, 3, "MOVE1", false, Color.white);
			map.Cells[3, 3].AddSprite(map, 3, 3, 3, "MOVE2", false, Color.white);
		});
		// MOVE1 becomes a dot with CompareID 121 and MOVE2 a block with 122 that cannot be
		// selected.
		Assert.Equal(121, game.GRID(2, 2).CompareID);
		var block = game.GRID(3, 3);
		Assert.Equal(122, block.CompareID);
		Assert.False(block.IsSelectable);
		// a saved level keeps each MOVE dot by its id and cell, next to the named dots
		var saved = (List<object>)GameManager.get.SaveGame().data[2][1];
		// Each MOVE dot is saved as three entries: its id, then x and y.
		Assert.Equal(new object[] { 122, 3, 3 }, saved.Skip(saved.IndexOf(122)).Take(3));
		Assert.Contains(saved, o => o is string);
		// a bomb's cross under the block: the destructible one in it blasts, the block stays and falls into the hole
		Host.Touch(UI.BombLeftDragger.onDown.gameObject, new Vector2(540, 100), Host.Cell(3, 2));
		Host.Frames(100);
		// With the cells below it blasted, the block falls from (3, 3) to (3, 1).
		Assert.Same(block, game.GRID(3, 1));
		Assert.DoesNotContain(Dots(game), d => d.CompareID == 121);
	}

	[Fact]
	public void SupplyDestroyAndCleaningGoalsArePlayed()
	{
		foreach (var goal in new[] { GoalType.Supply, GoalType.Destroy, GoalType.Cleaning })
		{
			var game = Play((int)goal);
			Assert.Equal(goal, GoalManager.get.GoalChecker[game][0].goalType);
			Assert.True(GoalManager.get.GoalChecker[game][0].target > 0);
			if (Line(game, 3) is VectorI[] line)
				Drag(line);
			Host.Press("SessionManager.EscapeCloseLevels");
			Host.Frames(60);
		}
	}

	[Fact]
	public void SupplyItemsAreBroughtDownIntoTheBasketRow()
	{
		var game = Play((int)GoalType.Supply);
		Assert.Contains(Cells(game), c => game.map.Cells[c.x, c.y].MissionTransferPullHave);
		// lines under the items, as many as can be, until the items are in; a new board when no line is left
		for (int i = 0; i < 60 && !game.m_Win; i++)
		{
			// 101 is the supply item; the lines chosen first are those with the most cells under
			// an item.
			var items = Cells(game).Where(c => game.GRID(c)?.CompareID == 101).ToArray();
			var line = Lines(game, 3, true).OrderByDescending(l => l.Count(c => items.Any(t => t.x == c.x && t.y > c.y))).FirstOrDefault();
			if (line != null)
				Drag(line);
			else
			{
				Restart();
				game = Play((int)GoalType.Supply);
			}
		}
		Assert.True(game.m_Win);
	}

	[Fact]
	public void TheBrickAndMovePrefabsOutliveEachHardGame()
	{
		// the game closes and destroys its own objects; the prefabs that make its bricks and MOVE dots stay for the next game
		for (int i = 0; i < 2; i++)
		{
			var game = Play(0, null, true);
			// Hard difficulty gives the TO_BRICK bonus a value of 1.
			Assert.Equal(1, game.currentSession.map.MapParamsStruct.GetBonus("TO_BRICK").Value.CurrentValue);
			Assert.True(UI.CallonLevelCache.OfType<DOT_TO_BRICKS>().Single().prefab != null);
			Assert.True(game.DYNAMIC.MOVE_prefab != null && game.DYNAMIC.MOVEDestr_prefab != null);
			Host.Press("SessionManager.EscapeCloseLevels");
			Host.Frames(60);
		}
	}

	[Fact]
	public void TheNoiseThatMovesTheDotsRunsBetweenItsPointsAndWrapsBelowZero()
	{
		Play();
		var noise = FastFunctions.get;
		// halfway between the 8th and the 9th of the 16 points of the first row
		Assert.Equal((noise.noisearray[7] + noise.noisearray[8]) / 2, noise.Perlin(7.5f / 15, 0), 4);
		// The noise repeats every 1 on both axes: -0.25 and -1.25 wrap to 0.75, and -0.7 and -1.7
		// wrap to 0.3.
		Assert.Equal(noise.Perlin(0.75f, 0.3f), noise.Perlin(-0.25f, -0.7f), 4);
		Assert.Equal(noise.Perlin(0.75f, 0.3f), noise.Perlin(-1.25f, -1.7f), 4);
	}
}
