// Stand-in for UnityEngine.RaycastHit2D (Unity engine): what Physics2D.Raycast hit; false when nothing was hit.
namespace UnityEngine
{
	public struct RaycastHit2D
	{
		public Collider2D collider;

		public Vector2 point;

		public float distance;

		public Transform transform
		{
			get { return collider == null ? null : collider.transform; }
		}

		public static implicit operator bool(RaycastHit2D hit)
		{
			return hit.collider != null;
		}
	}
}
