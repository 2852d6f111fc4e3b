// An item shown on a dot in the game world; takes the dot's colour.
using UnityEngine;

class OnDotItemMAP : OnDotExtensionAbstract
{
    public TextMeshIntOvveride text;

    internal void SetColor(Color color)
    {
        foreach (SpriteRenderer sr in GetComponentsInChildren<SpriteRenderer>(true))
            sr.color = color;
        if (text)
            text.textMesh.color = color;
    }
}
