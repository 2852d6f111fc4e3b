/*
 * Singleton holding one UI Text reference set in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;

internal class TextHelper : StaticField<TextHelper>
{
    public Text DotText;
}
