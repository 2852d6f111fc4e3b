/*
 * Applies a skin: SetSkin takes the Colors entry whose SkinTarget matches, or the first entry if
 * none does. It deactivates the objects of every entry, reactivates only the chosen entry's
 * objects, and tints all target texts and images with its color.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;
using System;

[ExecuteInEditMode]
internal class UISkinColorizer : MonoBehaviour
{
    public Text[] targetTexts;
    public Image[] targetImages;
    public UISkinColorizerStruct[] Colors = new[] { new UISkinColorizerStruct() { targetColor = Color.white } };

    internal void SetSkin(int SkinTarget)
    {
        int foundColor = ArrayUtility.IndexOf(Colors, c => c.SkinTarget == SkinTarget);
        if (foundColor == -1) foundColor = 0;
        foreach (var item in Colors)
            foreach (var item2 in item.objects)
                item2.SetActive(false);
        foreach (var item in Colors[foundColor].objects)
            item.SetActive(true);
        foreach (var item in targetTexts)
            item.color = Colors[foundColor].targetColor;
        foreach (var item in targetImages)
            item.color = Colors[foundColor].targetColor;
    }
}
