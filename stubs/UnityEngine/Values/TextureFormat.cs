// Stand-in for UnityEngine.TextureFormat (Unity engine).
namespace UnityEngine
{
	public enum TextureFormat
	{
		ARGB32 = 5
	}
}
