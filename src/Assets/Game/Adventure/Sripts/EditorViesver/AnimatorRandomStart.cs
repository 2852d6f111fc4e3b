// Starts its Animator's "ANIM1" state at a random point so neighbouring map items do not animate in step.
using UnityEngine;

internal class AnimatorRandomStart : MonoBehaviour
{
    public Animator animator;

    private void OnEnable()
    {
        animator.Play(AnimatorOverride.ANIM1, 0, Random.Range(0f, 1f));
    }
}
