// The other half of MapWorldGenerator: the extra tiles kept per cell (goal marks) and the editor's overlay position.
using UnityEngine;

internal partial class MapWorldGenerator
{
	/// <summary>
	/// Type 2 places the tile at foreground depth.
	/// </summary>
	internal Vector3 GetGridLocalPosByType(int x, int y)
	{
		return this.GetGridLocalPosByType(x, y, 2);
	}

	private void AddToTempSprite(int x, int y, MapTile tile)
	{
		// Each cell's array is created on first use.
		if (this.TempSprite[x, y] == null)
		{
			this.TempSprite[x, y] = new MapTile[0];
		}
		ArrayUtility.Add<MapTile>(ref this.TempSprite[x, y], tile);
	}

	private void DestroyTempSprite(int x, int y, MapTile tile)
	{
		if (this.TempSprite[x, y] != null)
		{
			ArrayUtility.Remove<MapTile>(ref this.TempSprite[x, y], tile);
		}
		// The tile is destroyed even when the cell has no array.
		UnityEngine.Object.Destroy(tile.gameObject);
	}
}
