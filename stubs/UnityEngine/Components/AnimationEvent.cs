// Stand-in for UnityEngine.AnimationEvent (Unity engine): the method a clip calls at a time into it.
namespace UnityEngine
{
	public class AnimationEvent
	{
		public string functionName;
		public float time;
	}
}
