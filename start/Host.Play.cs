// The start, for the game board: where a board cell is on the screen, for drags and touches.
using UnityEngine;

public static partial class Host
{
	// The screen point of cell x, y of a player's board.
	public static Vector2 Cell(int x, int y, int player = 0)
	{
		var game = GameManager.get.currentGame[player];
		return game.gameCamera.WorldToScreenPoint(game.worldGenerator.GetGridWorldPos(new VectorI(x, y)));
	}
}
