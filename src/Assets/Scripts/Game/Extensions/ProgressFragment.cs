/*
 * Drives a segmented progress bar. Value is clamped to 0..1, the fill images snap to steps of
 * 1/ProgressCount, and each fragment marker turns on (full alpha and scale) or off (alpha 0.1 and
 * half scale) depending on whether the fill covers it. GetCost gives the share of the bar between
 * a fragment and the one before it.
 */
using UnityEngine;
using UnityEngine.UI;
using Protection;

class ProgressFragment : MonoBehaviour
{
    public ProgressFragmentElement[] fragments;
    public RectTransform ProgressRect;
    public Image[] prgress;
    public int ProgressCount = 16;

    /// <summary>
    /// Static scratch vector shared by all instances.
    /// </summary>
    static Vector3 scale;

    float m_value;
    internal float Value
    {
        get { return m_value; }
        set
        {
            m_value = value.Clamp(0, 1);
            for (int i = 0; i < prgress.Length; i++)
                prgress[i].fillAmount = (int)(m_value * ProgressCount) / (float)ProgressCount;
            float ImWitdh = ProgressRect.sizeDelta.x;
            foreach (var item in fragments)
            {
                // Hysteresis: an inactive marker switches on only once the fill passes its right
                // edge, and an active one stays on until the fill falls below its left edge.
                if (!item.active)
                    item.active = ((item.thisRect.anchoredPosition.x + item.thisRect.sizeDelta.x) / ImWitdh) < (prgress[0].fillAmount);
                else
                    item.active = ((item.thisRect.anchoredPosition.x / ImWitdh) < (prgress[0].fillAmount));
                item.SetAlpha(item.active ? 1 : 0.1f);
                item.EnableObj.SetActive(item.active);

                scale.x = scale.y = scale.z = item.active ? 1f : 0.5f;
                item.transform.localScale = scale;
            }
        }
    }

    /// <summary>
    /// Assumes fragments are ordered left to right; markers at 25% and 50% of the width give a cost
    /// of 0.25 for index 1.
    /// </summary>
    internal float GetCost(int index)
    {
        var value = fragments[index].thisRect.anchoredPosition.x / ProgressRect.sizeDelta.x;
        if (index == 0)
            return value;
        return value - (fragments[index - 1].thisRect.anchoredPosition.x / ProgressRect.sizeDelta.x);
    }
}
