// Stand-in for UnityEngine.Texture (Unity engine): size only.
namespace UnityEngine
{
	public class Texture : Object
	{
		public int width;
		public int height;
	}
}
