/*
 * Runs in edit mode as well. Each frame it stretches this rect to span from its own position to
 * OutPoint, flipping its scale by direction. The static scale and size buffers are shared by all
 * instances and are overwritten before each use.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[ExecuteInEditMode]
internal class ui_connect : MonoBehaviour
{
    public RectTransform thisRect;
    [SerializeField]
    RectTransform OutPoint;
    internal Vector3 IN_POSITION
    {
        get { return thisRect.position; }
        set { thisRect.position = value; }
    }
    internal Vector3 OUT_POSITION
    {
        get { return OutPoint.position; }
        set { OutPoint.position = value; }
    }
    static Vector3 scale = new Vector3();
    static Vector2 size = new Vector2();
    void Update()
    {
        if (thisRect == null) return;
        var l = IN_POSITION - OUT_POSITION;
        var p = OUT_POSITION;
        // Flips x when the in point lies right of the out point, and flips y when it lies below
        // it.
        scale.Set(l.x > 0 ? -1 : 1, l.y < 0 ? -1 : 1, 1);
        thisRect.localScale = scale;
        // Puts OutPoint back at the world position it had before the scale change, in case scaling
        // moved it.
        OUT_POSITION= p;
        size.Set(Math.Abs(OutPoint.anchoredPosition.x - thisRect.anchoredPosition.x), System.Math.Abs(OutPoint.anchoredPosition.y - thisRect.anchoredPosition.y));
        thisRect.sizeDelta = size;
    }
}
