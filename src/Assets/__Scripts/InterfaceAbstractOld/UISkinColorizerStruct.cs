// One skin's look for UISkinColorizer: the skin it is for, the colour of the targets and the objects shown with it.
using System;
using UnityEngine;

[Serializable]
internal struct UISkinColorizerStruct
{
    public int SkinTarget;
    public Color targetColor;
    public GameObject[] objects = new GameObject[0];

    public UISkinColorizerStruct()
    {
    }
}
