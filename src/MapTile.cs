// One generated map tile: its sprite layers, the border variant it shows and its quarter-turn rotation.
using UnityEngine;

internal class MapTile : MonoBehaviour
{
	public SpriteRenderer[] sprites;

	/// <summary>
	/// Border variant offset 0-5, chosen by GenerateSprite.
	/// </summary>
	internal int dirs;

	/// <summary>
	/// Number of -90 degree turns about z; stays 0 when there is no turn.
	/// </summary>
	internal int rotationInd;
}
