using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ExtensionTests : Game
{
	public ExtensionTests()
	{
		// Any log other than a plain Log fails the test, so warnings and errors in a game count as
		// failures.
		Application.logMessageReceived += (m, s, t) => Assert.True(t == LogType.Log, m);
	}

	static GameDotsBox G => (GameDotsBox)GameManager.get.currentGame.Single();
	static UIDotsBox UI => (UIDotsBox)G.uimanager;

	// Free style for one player on the largest board, with the highest score goal and the default bonuses (TO_MULTY, RAGE),
	// and the bonus buttons of these indexes tapped once.
	static void Play(params int[] bonuses)
	{
		Host.Press("Menu_MAINMENU.AdventureFreeStyle");
		Host.Choose("MapConfig.DropDown_SizeX", 7);
		Host.Choose("MapConfig.DropDown_SizeY", 7);
		Host.Choose("MapConfig.DropDown_GoalVals", 4);
		Host.Frames(60);
		// As the tests read them: index 0 gives TO_BRICK, 2 gives TO_ITEM, and 3 turns the shape
		// bonus off.
		foreach (var b in bonuses)
			UnityEngine.EventSystems.EventSystem.Tap(Menu_FREESTYLE.get.mapSelector.targetConfig.bonusSequence.buttons[b].button.gameObject);
		Host.Press("Menu_FREESTYLE.StartGame");
		// The frames let the board fill before a line is looked for.
		Host.Frames(400);
	}

	/// <summary>
	/// Without diagonals: only across, up and down.
	/// </summary>
	static IEnumerable<VectorI[]> AllLines => Lines(G, 3);

	static void DragALine(VectorI[] line = null)
	{
		Host.Drag((line ?? AllLines.First()).Select(c => Host.Cell(c.x, c.y)).ToArray());
		Host.Frames(60);
	}

	[Fact]
	public void RageFillsWithLinesAndBlastsARowAndColumnWhenFull()
	{
		Play();
		Assert.True(UI.rage.gameObject.activeInHierarchy);
		DragALine();
		Assert.True(UI.rage.progress.Value > 0);
		UI.rage.progress.Value = 0.99f;
		var moves = UI.Moves;
		DragALine();
		// 0.99 leaves room for just one more line, so the bar fills and empties again.
		Assert.Equal(0, UI.rage.progress.Value);
		// The blast counts as a move on top of the line's own: two in all.
		Assert.Equal(moves + 2, UI.Moves);
	}

	[Fact]
	public void ALineThroughAMultiplierDotScoresDouble()
	{
		Play();
		// the filled board carries an x2 dot; when no line runs through it, the game's own attach puts one on a line
		var line = AllLines.FirstOrDefault(l => l.Any(c => G.GRID(c).Extension is not null));
		if (line == null)
			UI.CallonLevelCache.OfType<ADD_ONDOT_SCORE>().Single().AttachExtension(G.GRID((line = AllLines.First())[0]));
		var item = line.Select(G.GRID).First(d => d.Extension is not null).Extension;
		DragALine(line);
		Assert.Equal(1, UI.Moves);
		// A plain line of three scores 9; through the x2 dot it scores 18.
		Assert.Equal(2 * 9, UI.memoryScore.Get());
		// The multiplier is used up by the line.
		Assert.True(item == null);
	}

	[Fact]
	public void TheItemButtonPutsRingDotsOnTheBoardThatGiveAnItem()
	{
		Play(2);
		Assert.Equal(1, G.currentSession.map.MapParamsStruct.GetBonus("TO_ITEM").Value.CurrentValue);
		// The line avoids the multiplier, so its score is not doubled.
		var ring = AllLines.FirstOrDefault(l => l.Any(c => G.GRID(c).Extension?.TYPE == OnDotExtensionType.Pre_Ring) && l.All(c => G.GRID(c).Extension?.TYPE != OnDotExtensionType.Multy));
		if (ring == null)
			UI.CallonLevelCache.OfType<ADD_ONDOT_ITEMS>().Single().AttachExtension(G.GRID((ring = AllLines.First(l => l.All(c => G.GRID(c).Extension is null)))[0]), OnDotExtensionType.Pre_Ring);
		DragALine(ring);
		Assert.Equal(1, UI.Moves);
		// every other ring leaves its item on a dot, the others blast the cells around instead
		var score = UI.memoryScore.Get();
		// Exactly one holds: the score is above a plain line's 9, or an item dot lies on the
		// board.
		Assert.True(score > 9 ^ Dots(G).Any(d => d.Extension?.TYPE is OnDotExtensionType.Lighting or OnDotExtensionType.Orb), "score " + score);
	}

	[Fact]
	public void ItemsFromALineAreDraggedOntoTheBoard_LightingBlastsARow_AnOrbEveryDotOfAColour()
	{
		Play(2);
		var items = UI.CallonLevelCache.OfType<ADD_ONDOT_ITEMS>().Single();
		foreach (var type in new[] { OnDotExtensionType.Lighting, OnDotExtensionType.Orb })
		{
			var line = AllLines.First(l => l.All(c => G.GRID(c).Extension is null));
			items.AttachExtension(G.GRID(line[0]), type);
			DragALine(line);
			var target = new VectorI(3, 3);
			// The hit dots are gathered before the touch, which destroys them.
			var hit = Dots(G).Where(d => (type == OnDotExtensionType.Lighting ? d.y == target.y : d.CompareID == G.GRID(target).CompareID)).ToArray();
			var score = UI.memoryScore.Get();
			// Drags the item from the slot at screen (540, 100) to the target cell.
			Host.Touch(UI.CenterDragger.onDown.gameObject, new Vector2(540, 100), Host.Cell(target.x, target.y));
			Assert.All(hit, d => Assert.True(d.WasDestroy));
			Assert.True(UI.memoryScore.Get() > score);
			Host.Frames(60);
		}
	}

	[Fact]
	public void TheBrickButtonTurnsASquareOfOneColourIntoBricks()
	{
		Play(0);
		Assert.Equal(1, G.currentSession.map.MapParamsStruct.GetBonus("TO_BRICK").Value.CurrentValue);
		// a dot that lands next to three of its colour in a square turns the four into bricks
		// a board left without lines, or played long, is played again
		for (var i = 0; i < 40 && !Bricks(); i++)
			if (AllLines.Any() && UI.Moves < 8)
				DragALine();
			else
			{
				Restart();
				Play(0);
			}
		Assert.True(Bricks());
	}

	// A line of four dots without items, in a row (LINE, bonus 5) or a square (BOX, bonus 10), on a board played anew until it has one.
	VectorI[] PlayToAShape(params int[] bonuses)
	{
		VectorI[] line;
		// Distinct columns times distinct rows is 4 only for a straight line (4×1 or 1×4) or a
		// square (2×2); an L gives 3×2 = 6.
		for (Play(bonuses); (line = Lines(G, 4).FirstOrDefault(l => l.All(c => G.GRID(c).Extension is null) && l.Select(c => c.x).Distinct().Count() * l.Select(c => c.y).Distinct().Count() == 4)) == null; Play(bonuses))
			Restart();
		return line;
	}

	/// <summary>
	/// A square spans exactly two columns; a straight line spans one or four.
	/// </summary>
	static bool Box(VectorI[] line) => line.Select(c => c.x).Distinct().Count() == 2;

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void ALineInAShapeScoresTheShapesBonusOnlyWithTheShapeButtonOn(bool off)
	{
		var line = PlayToAShape(off ? new[] { 3 } : new int[0]);
		DragALine(line);
		// Four dots score 12, plus 10 for a square or 5 for a line, or nothing when button 3
		// turned the shape bonus off.
		Assert.Equal(12 + (off ? 0 : Box(line) ? 10 : 5), UI.memoryScore.Get());
	}

	// the shape made in a game is new in the adventure's level-up window; a skill point raises its bonus by 10 %, kept after a restart
	[Fact]
	public void AShapeMadeIsListedForLevelUpAndItsUpgradeIsKept()
	{
		var line = PlayToAShape();
		DragALine(line);
		Restart();
		Host.Press("Menu_MAINMENU.AdventureOpen");
		Host.Press("ADV_UPPER.ShowLevels");
		Assert.Contains("NameText: " + (Box(line) ? "BOX" : "LINE"), Host.Screen());
		Assert.Contains("UpNew.UpNewText: NEW", Host.Screen());
		Assert.Contains("SkillPointsText: SKILL POINT 1", Host.Screen());
		Host.Press("LEVELSUP_item_buttons.OnButton");
		Assert.Contains("ConformWindow.text: Do yopu want upgrade " + (Box(line) ? "BOX" : "LINE"), Host.Screen());
		WindowsManager.get.ConformWindow.Conform();
		Host.Frames(30);
		Host.Escape();
		Host.Frames(100);
		Assert.DoesNotContain("SkillPointsText", Host.Screen());
		Restart();
		Host.Press("Menu_MAINMENU.AdventureOpen");
		Host.Press("ADV_UPPER.ShowLevels");
		Assert.Contains("SkillPointsText: SKILL POINT 0", Host.Screen());
		// After one upgrade, 10 becomes 11 and 5 becomes 6.
		Assert.Contains("CostText: " + (Box(line) ? 11 : 6), Host.Screen());
		Assert.DoesNotContain("UpNew", Host.Screen());
	}

	/// <summary>
	/// At least four: the square that was turned.
	/// </summary>
	static bool Bricks() => Dots(G).Count(d => d is Dot_BrickCustom) >= 4;
}
