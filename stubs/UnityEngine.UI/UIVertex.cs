// Stand-in for UnityEngine.UIVertex (Unity UI): one vertex of a UI mesh.
namespace UnityEngine
{
	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
	}
}
