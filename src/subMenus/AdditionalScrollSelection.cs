// The map editor's palette: items cloned from a prefab (sprite, colour, alpha, turn, symbol); tapping one selects it.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps one clone of the prefab per sprite. On each clone, param[0] holds the image, param[1] the
/// selection mark and texts[0] the symbol.
/// </summary>
internal class AdditionalScrollSelection : MonoBehaviour
{
    public ButtonOverride itemPrefab;
    internal Action<int> OnItemClicked;
    internal Action OnBeforeInteractableOnDown;

    private readonly List<ButtonOverride> items = new List<ButtonOverride>();
    private string[] names = new string[0];
    private int selected;
    private bool interactable = true;

    internal string CurrentSpriteName
    {
        get { return names[selected]; }
    }

    /// <summary>
    /// Negative indices become 0 and others pass unchanged: -3 gives 0, 4 gives 4.
    /// </summary>
    internal int IntToOffset(int index)
    {
        return Math.Max(0, index);
    }

    internal void SetSprites(Sprite[] sprites, string[] names, int select, int[] overlay = null, Color[] colors = null, float[] alphas = null, string[] symbols = null)
    {
        // The old clones are destroyed before new ones are made, so items matches the latest
        // sprites. The prefab is hidden and serves only as a template.
        foreach (var item in items)
            Destroy(item.gameObject);
        items.Clear();
        itemPrefab.gameObject.SetActive(false);
        this.names = names;
        for (int i = 0; i < sprites.Length; i++)
        {
            var item = Instantiate(itemPrefab, itemPrefab.transform.parent);
            item.gameObject.SetActive(true);
            var image = item.param[0].GetComponent<Image>();
            image.sprite = sprites[i];
            Color color = colors == null ? Color.white : colors[i];
            if (alphas != null) color.a = alphas[i];
            image.color = color;
            // overlay counts quarter turns: 1 turns the image 90 degrees, 3 turns it 270.
            if (overlay != null) image.transform.localRotation = Quaternion.Euler(0f, 0f, overlay[i] * 90);
            if (symbols != null) item.texts[0].text = symbols[i] ?? string.Empty;
            // Copied on each pass so each click lambda keeps its own index, not the loop
            // variable's final value.
            int index = i;
            item.onClick += () => Click(index);
            items.Add(item);
        }
        interactable = true;
        // Clamped into names: select 9 with 5 names gives 4, and -2 gives 0.
        selected = Math.Max(0, Math.Min(select, names.Length - 1));
        RefreshSelection();
    }

    internal void Disable()
    {
        // While the palette is disabled, no item shows the selection mark. The next tap turns it
        // back on.
        interactable = false;
        RefreshSelection();
    }

    internal void SetItemIndex(int index)
    {
        selected = index;
        RefreshSelection();
        // Setting the index from code also raises OnItemClicked, just as a tap does.
        if (OnItemClicked != null) OnItemClicked(index);
    }

    private void Click(int index)
    {
        if (!interactable)
        {
            // A tap on a disabled palette turns it back on and raises OnBeforeInteractableOnDown
            // before the selection changes.
            interactable = true;
            if (OnBeforeInteractableOnDown != null) OnBeforeInteractableOnDown();
        }
        SetItemIndex(index);
    }

    private void RefreshSelection()
    {
        for (int i = 0; i < items.Count; i++)
            items[i].param[1].SetActive(interactable && i == selected);
    }
}
