/*
 * One marker on a ProgressFragment bar; ProgressFragment sets active, and SetAlpha changes only
 * the alpha of every image.
 */
using UnityEngine;
using UnityEngine.UI;

class ProgressFragmentElement : MonoBehaviour
{
    public RectTransform thisRect;
    public Image[] images;
    internal bool active = false;
    public GameObject EnableObj;
    internal void SetAlpha(float alpha)
    {
        foreach (var item in images)
        {
            Color color = item.color;
            color.a = alpha;
            item.color = color;
        }
    }
}
