// Stand-in for UnityEngine.AnimationClip (Unity engine): name and length only.
namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length;
	}
}
