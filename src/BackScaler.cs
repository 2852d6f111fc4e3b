/*
 * Every frame, also in edit mode, copies targetScaler's Y scale into this object's X scale, then
 * resizes thisRect and sets its side offsets from half of RefWidth's width.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
class BackScaler : MonoBehaviour
{
    public RectTransform RefWidth;
    public RectTransform thisRect;
    public RectTransform targetScaler;

    public float targetWidth = 450;

    static Vector3 scale;
    static Vector2 rectValue;
    void Update()
    {
        if (thisRect == null)
            return;

        scale = transform.localScale;
        scale.x = targetScaler.localScale.y;
        transform.localScale = scale;

        rectValue = thisRect.sizeDelta;
        // Dividing by the scale keeps the shown width fixed: with scale 0.5 and targetWidth 450
        // the rect becomes 900 wide.
        rectValue.x = targetWidth / scale.x;
        thisRect.sizeDelta = rectValue;

        float width = RefWidth.sizeDelta.x/2f;

        // With RefWidth 400 (half is 200) and scale 0.5, offsetMin.x becomes -200 and offsetMax.x
        // becomes 200.
        rectValue = thisRect.offsetMin;
        if (scale.x <= 0) rectValue.x = -width / targetScaler.localScale.y;
        else if (scale.x > 1f) rectValue.x = 0;
        else rectValue.x = -width * (1f - scale.x) / (targetScaler.localScale.y);
        thisRect.offsetMin = rectValue;

        rectValue = thisRect.offsetMax;
        if (scale.x <= 0) rectValue.x = -width / targetScaler.localScale.y;
        else if (scale.x > 1f) rectValue.x = 0;
        else rectValue.x = width * (1f - scale.x) / (targetScaler.localScale.y);
        thisRect.offsetMax = rectValue;
    }
}
