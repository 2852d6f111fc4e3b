/*
 * Lays out a horizontal stacked bar. Each value's share of the total sets its rect's width as a
 * fraction of thisRect's width, and the rects are placed end to end from the left in the matching
 * colors. Images beyond the value count are hidden.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

internal class DiagramSequence : MonoBehaviour
{
    public RectTransform thisRect;
    public RectTransform[] rects;

    public Image[] images;

    internal void SetValues(float[] vals, Color[] colors)
    {
        var prec = new float[vals.Length];
        var sum = vals.Sum();
        for (var i = 0; i < prec.Length; i++)
            prec[i] = sum == 0 ? 0 : vals[i] / sum;

        var Pos = 0f;
        for (var i = 0; i < images.Length; i++)
            if (i >= vals.Length)
            {
                images[i].gameObject.SetActiveFix(false);
            }
            else
            {
                images[i].gameObject.SetActiveFix();
                var rt = rects[i].sizeDelta;
                rt.x = thisRect.sizeDelta.x * prec[i];
                rects[i].sizeDelta = rt;

                var rp = rects[i].anchoredPosition;
                rp.x = thisRect.sizeDelta.x * Pos;
                rects[i].anchoredPosition = rp;
                images[i].color = colors[i];
                Pos += prec[i];
            }
    }
}
