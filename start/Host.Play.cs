// The start, for the game board: where a board cell is on the screen, for drags and touches, and the board as text.
using System.Linq;
using System.Text;
using UnityEngine;

public static partial class Host
{
	// The screen point of cell x, y of a player's board.
	public static Vector2 Cell(int x, int y, int player = 0)
	{
		var game = GameManager.get.currentGame[player];
		return game.worldGenerator.TargetGame.gameCamera.WorldToScreenPoint(game.worldGenerator.GetGridWorldPos(new VectorI(x, y)));
	}

	// A player's board, top row first: each dot by the first letter of its type (# for a block, a moving or goal dot) with the
	// screen point of its cell, for drags (a turned board's rows and columns run any way on the screen); . where there is none.
	public static string Board(int player = 0)
	{
		if (player >= GameManager.get.currentGame.Count)
			return "no board\n";
		var game = (GameDotsBox)GameManager.get.currentGame[player];
		var map = game.currentSession.map;
		var sb = new StringBuilder();
		for (int y = map.CellsHeight - 1; y >= 0; y--)
			sb.AppendLine("y " + y + ": " + string.Join(" ", Enumerable.Range(0, map.CellsWidth).Select(x =>
			{
				var dot = game.GRID(x, y);
				var at = Cell(x, y, player);
				return dot == null ? "." : (dot.CompareID < GameManager.get.DotInfo.Length ? GameManager.get.DotInfo[dot.CompareID].Name.Substring(0, 1) : "#") + "@" + (int)at.x + "," + (int)at.y;
			})));
		return sb.ToString();
	}
}
