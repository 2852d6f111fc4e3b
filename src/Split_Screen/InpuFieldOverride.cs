// Wraps a UI InputField (player or map name) and the player index label beside it.
using UnityEngine;
using UnityEngine.UI;

internal class InpuFieldOverride : MonoBehaviour
{
    public InputField input;
    public Text PlayerIndex;
    internal bool wasInit;

    private void OnDisable()
    {
        wasInit = false;
    }

    internal void SetText(string text)
    {
        wasInit = true;
        input.text = text;
    }
}
