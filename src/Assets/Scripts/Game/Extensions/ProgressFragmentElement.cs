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
            Color c2 = item.color;
            c2.a = alpha;
            item.color = c2;
        }
    }
}
