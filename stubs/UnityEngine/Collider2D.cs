// Stand-in for UnityEngine.Collider2D (Unity engine): a 2D collider with a local offset; only raycasts use it.
namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		public Vector2 offset;
	}
}
