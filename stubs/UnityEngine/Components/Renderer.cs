// Stand-in for UnityEngine.Renderer (Unity engine): enabled flag and material (a default one, as Unity gives); draws nothing.
namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial = new Material();
	}
}
