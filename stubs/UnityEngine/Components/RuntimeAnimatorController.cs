// Stand-in for UnityEngine.RuntimeAnimatorController (Unity engine): the clips of an animator controller.
namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips = new AnimationClip[0];
	}
}
