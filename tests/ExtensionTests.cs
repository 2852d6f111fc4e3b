using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ExtensionTests : Game
{
	public ExtensionTests()
	{
		Application.logMessageReceived += (m, s, t) => Assert.True(t == LogType.Log, m);
	}

	static GameDotsBox G => (GameDotsBox)GameManager.get.currentGame.Single();
	static UIDotsBox UI => (UIDotsBox)G.uimanager;

	// Free style for one player on the largest board, with the highest score goal and the default bonuses (TO_MULTY, RAGE).
	static void Play()
	{
		Host.Press("Menu_MAINMENU.AdventureFreeStyle");
		Host.Choose("MapConfig.DropDown_SizeX", 7);
		Host.Choose("MapConfig.DropDown_SizeY", 7);
		Host.Choose("MapConfig.DropDown_GoalVals", 4);
		Host.Press("Menu_FREESTYLE.StartGame");
		Host.Press("ReadyDisplay.AnimationComplete");
		Host.Frames(400);
	}

	// Every line of three dots of one colour from a cell, across and up or down.
	static IEnumerable<VectorI[]> Lines(List<VectorI> p)
	{
		var a = p[p.Count - 1];
		if (p.Count == 3)
			yield return p.ToArray();
		else
			foreach (var n in new[] { new VectorI(a.x + 1, a.y), new VectorI(a.x - 1, a.y), new VectorI(a.x, a.y + 1), new VectorI(a.x, a.y - 1) })
				if (n.x >= 0 && n.y >= 0 && n.x < G.map.CellsWidth && n.y < G.height && !p.Contains(n) && G.GRID(n)?.CompareID == G.GRID(a).CompareID)
					foreach (var l in Lines(new List<VectorI>(p) { n }))
						yield return l;
	}

	static void DragALine()
	{
		var line = Enumerable.Range(0, G.map.CellsWidth * G.height).Select(c => new VectorI(c % G.map.CellsWidth, c / G.map.CellsWidth))
			.Where(c => G.GRID(c) != null).SelectMany(c => Lines(new List<VectorI> { c })).First();
		Host.Drag(line.Select(c => Host.Cell(c.x, c.y)).ToArray());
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
		Assert.Equal(0, UI.rage.progress.Value);
		Assert.Equal(moves + 2, UI.Moves);
	}
}
