// Drives an Animator's "ANIM1" state by normalized time (enabling or disabling this component does the same to the Animator).
using UnityEngine;

internal class AnimatorOverride : MonoBehaviour
{
    internal static readonly int ANIM1 = Animator.StringToHash("ANIM1");
    public Animator animator;

    internal float Speed
    {
        get { return animator.speed; }
        set { animator.speed = value; }
    }

    internal void Play(float normalizedTime)
    {
        animator.Play(ANIM1, 0, normalizedTime);
    }

    private void OnEnable()
    {
        animator.enabled = true;
    }

    private void OnDisable()
    {
        animator.enabled = false;
    }
}
