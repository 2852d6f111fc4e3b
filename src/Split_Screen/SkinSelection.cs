// Picks one skin (sprite, colour, scale) with the scene's previous/next buttons, skipping hidden skins; Value is the picked index.
using UnityEngine;
using UnityEngine.UI;

internal class SkinSelection : MonoBehaviour
{
    public Image preview;
    /// <summary>
    /// Cleared on every disable, so an owner that checks it before calling Initialize reloads the
    /// arrays each time the object is shown again.
    /// </summary>
    internal bool wasInit;
    internal int Value { get; private set; }

    /// <summary>
    /// Starts empty, so SetValue and Step do nothing before Initialize. Colors, hide and scales may
    /// stay null and then mean white, shown and scale 1.
    /// </summary>
    private Sprite[] sprites = new Sprite[0];
    private Color[] colors;
    private bool[] hide;
    private float[] scales;

    private void OnDisable()
    {
        wasInit = false;
    }

    internal void Initialize(Sprite[] sprites, Color[] colors, bool[] hide, float[] scales)
    {
        wasInit = true;
        this.sprites = sprites;
        this.colors = colors;
        this.hide = hide;
        this.scales = scales;
        SetValue(Value);
    }

    internal void SetValue(int value)
    {
        Value = value;
        // Value is stored even when out of range, so Value can report an index whose sprite is not
        // on the preview.
        if (value < 0 || value >= sprites.Length) return;
        preview.sprite = sprites[value];
        preview.color = colors == null ? Color.white : colors[value];
        float scale = scales == null ? 1f : scales[value];
        preview.transform.localScale = new Vector3(scale, scale, 1f);
    }

    public void Next()
    {
        Step(1);
    }

    public void Previous()
    {
        Step(-1);
    }

    private void Step(int dir)
    {
        for (int i = 1; i <= sprites.Length; i++)
        {
            // Wraps both ways: with 4 sprites, Value 0 and dir -1, i=1 gives ((-1 % 4) + 4) % 4 =
            // 3. Each index is tried at most once, and if all are hidden Value stays.
            int index = ((Value + dir * i) % sprites.Length + sprites.Length) % sprites.Length;
            if (hide == null || !hide[index])
            {
                SetValue(index);
                return;
            }
        }
    }
}
