// Stand-in for UnityEngine.TextMesh (Unity engine): keeps its text; draws nothing.
namespace UnityEngine
{
	public class TextMesh : Component
	{
		public string text;
		public Color color = Color.white;
	}
}
