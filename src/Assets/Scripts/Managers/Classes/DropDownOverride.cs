// Wraps a UI Dropdown: fills its options, selects by index or content and reads option texts.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

internal class DropDownOverride : MonoBehaviour
{
    public Dropdown dropDown;
    internal bool wasInit;
    /// <summary>
    /// Holds the index exactly as requested, before clamping. It can be outside the option range
    /// when SetValueIndex got such an index. A user change stores the chosen value here.
    /// </summary>
    internal int __unclampedIndex;

    internal bool interactable
    {
        get { return dropDown.interactable; }
        set { dropDown.interactable = value; }
    }

    internal int Index
    {
        get { return dropDown.value; }
    }

    private void Awake()
    {
        // The listener is added once. Every user change refreshes the menu windows with the new
        // index.
        dropDown.onValueChanged.AddListener(OnValueChanged);
    }

    private void OnDisable()
    {
        // wasInit is true only between a SetValueIndex call and the next disable.
        wasInit = false;
    }

    private void OnValueChanged(int value)
    {
        __unclampedIndex = value;
        MenuManager.get.RefreshWindows(value);
    }

    internal void SetDropList(string[] names, Sprite[] sprites)
    {
        // Each name gets the sprite at the same index. A null or shorter sprite array leaves the
        // remaining images null.
        dropDown.options = names.Select((n, i) => new Dropdown.OptionData(n, sprites != null && i < sprites.Length ? sprites[i] : null)).ToList();
    }

    internal void SetValueIndex(int index)
    {
        wasInit = true;
        // The value is clamped to 0..Count-1: index 5 with 3 options gives 2, and -2 gives 0.
        // Setting value can raise onValueChanged, which stores the clamped value, so the next line
        // must come after it to keep the requested index.
        dropDown.value = Math.Max(0, Math.Min(index, dropDown.options.Count - 1));
        __unclampedIndex = index;
    }

    internal void SetVauleByContent(string content)
    {
        // Text that is not found gives FindIndex -1, so the first option is selected.
        SetValueIndex(Math.Max(0, dropDown.options.FindIndex(o => o.text == content)));
    }

    internal void SetValueIndexOf(int[] values, int value)
    {
        // A value that is not found selects index 0.
        SetValueIndex(Math.Max(0, Array.IndexOf(values, value)));
    }

    internal string GetStringValue()
    {
        // Throws when the list has no options.
        return dropDown.options[dropDown.value].text;
    }

    internal int GetParsteInt(int index, char separator = 'x', int part = 0)
    {
        // For example, the text "1920x1080" with part 1 gives 1080. A missing part or non-numeric
        // text throws.
        return int.Parse(dropDown.options[index].text.Split(separator)[part]);
    }
}
