// Stand-in for UnityEngine.Sprite (Unity engine): a texture region and its border.
namespace UnityEngine
{
	public class Sprite : Object
	{
		public Texture2D texture;
		public Rect textureRect;
		public Vector4 border;

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture, textureRect = rect };
		}
	}
}
