// Stand-in for UnityEngine.StateMachineBehaviour (Unity engine): state callbacks; no state machine runs here.
using UnityEngine.Experimental.Director;

namespace UnityEngine
{
	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, AnimatorControllerPlayable controller)
		{
		}
	}
}
