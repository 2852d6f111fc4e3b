// A UI Text whose markers (e.g. "[0]") stand for inline icons.
using System;
using UnityEngine;
using UnityEngine.UI;

internal class TextPic : Text
{
    [Serializable]
    internal struct IconName
    {
        public string name;
        public Sprite sprite;
    }

    internal IconName[] icons = new IconName[0];

    internal void Initialize(params IconName[] icons)
    {
        this.icons = icons;
    }
}
