// The start, for the game board: where a board cell is on the screen, for drags and touches, and the board as text.
using System;
using System.Linq;
using System.Text;
using UnityEngine;

public static partial class Host
{
	// The screen point of cell x, y of a player's board.
	public static Vector2 Cell(int x, int y, int player = 0)
	{
		// A player index past the current games throws here.
		return Cell(GameManager.get.currentGame[player].worldGenerator, x, y);
	}

	static Vector2 Cell(MapWorldGenerator world, int x, int y)
	{
		return world.TargetGame.gameCamera.WorldToScreenPoint(world.GetGridWorldPos(new VectorI(x, y)));
	}

	// The rows of a map, top first: each cell by its letter (none: .) with its screen point.
	static string Rows(Map map, MapWorldGenerator world, Func<int, int, string> letter)
	{
		var sb = new StringBuilder();
		// Rows are printed from the highest y down, so a map 3 high prints y 2, y 1, then y 0.
		for (int y = map.CellsHeight - 1; y >= 0; y--)
			sb.AppendLine("y " + y + ": " + string.Join(" ", Enumerable.Range(0, map.CellsWidth).Select(x =>
			{
				var at = Cell(world, x, y);
				// A null letter prints "."; any other letter gets its cell's point in whole
				// pixels, such as o@120,340.
				return letter(x, y) is string l ? l + "@" + (int)at.x + "," + (int)at.y : ".";
			})));
		return sb.ToString();
	}

	// A player's board, top row first: each dot by the first letter of its type (# for a block, a moving or goal dot) with the
	// screen point of its cell, for drags (a turned board's rows and columns run any way on the screen); . where there is none.
	// With no game on, the map editor's board: o a dot cell, g one with a goal mark, w a wall.
	public static string Board(int player = 0)
	{
		// The editor's board is used only when no game runs and the editor is open; its marks
		// follow the map's first goal.
		if (GameManager.get.currentGame.Count == 0 && Menu_MAPEDIT.get.gameObject.activeInHierarchy)
		{
			var edit = Menu_MAPEDIT.get.m_map;
			var goal = edit.MapParamsStruct.goal[0];
			return Rows(edit, Menu_MAPEDIT.get.mapWorldGenerator, (x, y) =>
			{
				var c = edit.Cells[x, y];
				if (!c.AllowDots)
					return "w";
				// For goals other than Destroy, Cleaning and Supply, no cell is marked g.
				bool mark = goal == GoalType.Destroy ? c.MissionDestroyCount > 0 : goal == GoalType.Cleaning ? c.MissionaCleaningCount > 0 : goal == GoalType.Supply && c.MissionTransferObjectHave;
				return mark ? "g" : "o";
			});
		}
		if (player >= GameManager.get.currentGame.Count)
			return "no board\n";
		// The player's game must be a GameDotsBox, or this cast throws.
		var game = (GameDotsBox)GameManager.get.currentGame[player];
		// A CompareID beyond DotInfo prints "#".
		return Rows(game.currentSession.map, game.worldGenerator, (x, y) => game.GRID(x, y) is Dot dot
			? dot.CompareID < GameManager.get.DotInfo.Length ? GameManager.get.DotInfo[dot.CompareID].Name.Substring(0, 1) : "#" : null);
	}
}
