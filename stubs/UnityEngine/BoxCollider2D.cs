// Stand-in for UnityEngine.BoxCollider2D (Unity engine): a box of the given size around offset, in its transform's space.
namespace UnityEngine
{
	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = new Vector2(1f, 1f);
	}
}
