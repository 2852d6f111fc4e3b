// The dot skins the players pick from (split screen, tournament names): sprite, scale and whether it must be bought.
using System;
using UnityEngine;

internal class DotsSkinManager : StaticField<DotsSkinManager>
{
    [Serializable]
    internal struct SkinData
    {
        public string SkinName;
        public Sprite sprite;
        public float scale;
        public bool DisableSprite;
    }

    public SkinData[] skinData;
}
