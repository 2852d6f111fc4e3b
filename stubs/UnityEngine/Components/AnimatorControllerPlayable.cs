// Stand-in for UnityEngine.Experimental.Director.AnimatorControllerPlayable (old Unity 5 API): a type only.
namespace UnityEngine.Experimental.Director
{
	public class AnimatorControllerPlayable
	{
	}
}
