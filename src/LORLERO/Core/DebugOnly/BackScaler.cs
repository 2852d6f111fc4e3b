using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
class BackScaler : MonoBehaviour
{
    public RectTransform RefWidth;
    public RectTransform thisRect;
    public RectTransform targetScaler;

    public float targetWidth = 450;

    static Vector3 tv;
    static Vector2 tv2;
    void Update()
    {
        if (thisRect == null)
            return;

        tv = transform.localScale;
        tv.x = targetScaler.localScale.y;
        transform.localScale = tv;

        tv2 = thisRect.sizeDelta;
        tv2.x = targetWidth / tv.x;
        thisRect.sizeDelta = tv2;

        float width = RefWidth.sizeDelta.x/2f;

        tv2 = thisRect.offsetMin;
        if (tv.x <= 0) tv2.x = -width / targetScaler.localScale.y;
        else if (tv.x > 1f) tv2.x = 0;
        else tv2.x = -width * (1f - tv.x) / (targetScaler.localScale.y);
        thisRect.offsetMin = tv2;

        tv2 = thisRect.offsetMax;
        if (tv.x <= 0) tv2.x = -width / targetScaler.localScale.y;
        else if (tv.x > 1f) tv2.x = 0;
        else tv2.x = width * (1f - tv.x) / (targetScaler.localScale.y);
        thisRect.offsetMax = tv2;
    }
}
