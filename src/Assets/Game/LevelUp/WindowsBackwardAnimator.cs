// Opens a window by playing its "ANIM1" state forward and closes it by playing it backward, then hides the window.
using UnityEngine;

internal class WindowsBackwardAnimator : MonoBehaviour
{
    public Animator animator;
    public float openTime;
    internal bool NowOpen { get; private set; }

    internal void Open()
    {
        NowOpen = true;
        gameObject.SetActive(true);
    }

    internal void Close()
    {
        NowOpen = false;
    }

    private void Update()
    {
        openTime = Mathf.Clamp01(openTime + Time.deltaTime * 2 * (NowOpen ? 1 : -1));
        animator.Play(AnimatorOverride.ANIM1, 0, openTime);
        if (Time.deltaTime != 0 && openTime == 0 && !NowOpen)
            gameObject.SetActive(false);
    }
}
