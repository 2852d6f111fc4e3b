/*
 * A state machine behaviour whose state-exit override only passes the call on to the base
 * implementation and adds nothing of its own.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

internal class AnimStateMash : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, UnityEngine.Experimental.Director.AnimatorControllerPlayable controller)
    {
        base.OnStateExit(animator, stateInfo, layerIndex, controller);
    }
}
