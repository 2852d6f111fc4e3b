// Stand-in for UnityEngine.Renderer (Unity engine): enabled flag and material; draws nothing.
namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;
	}
}
