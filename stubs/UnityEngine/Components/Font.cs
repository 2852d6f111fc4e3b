// Stand-in for UnityEngine.Font (Unity engine): a named asset.
namespace UnityEngine
{
	public class Font : Object
	{
	}
}
