/*
 * One item of the horizontal scroll bar. It exposes its RectTransform for layout and switches its
 * first child on or off as it leaves or enters view.
 */
using UnityEngine;

internal interface IScrollDisabler
{
    void Enable();
    void Disable();
}

internal class HorizontalItems : MonoBehaviour, IScrollDisabler
{
    public RectTransform thisRect;

    private void Reset()
    {
        thisRect = GetComponent<RectTransform>();
    }

    public void Enable()
    {
        transform.GetChild(0).gameObject.SetActive(true);
    }

    public void Disable()
    {
        transform.GetChild(0).gameObject.SetActive(false);
    }
}
