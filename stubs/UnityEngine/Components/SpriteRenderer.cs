// Stand-in for UnityEngine.SpriteRenderer (Unity engine): sprite and colour; draws nothing.
namespace UnityEngine
{
	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}
}
