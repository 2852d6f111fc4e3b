// Stand-in for UnityEngine.AudioClip (Unity engine): a named asset, no samples.
namespace UnityEngine
{
	public class AudioClip : Object
	{
	}
}
