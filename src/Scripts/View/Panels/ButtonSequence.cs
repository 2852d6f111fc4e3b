/*
 * Handles a row of buttons that hold integer levels, in one of two modes. In looping mode each
 * button owns its own entry of Values, which is cycled on click and shown as an image fill.
 * Otherwise Values[0] holds a single level clamped to Min..Max, and buttons whose index is at or
 * below that level get changeColors[1]. OnClickedAction receives the shared array after each
 * click. Only the looping path creates Values on demand, so in the other mode Initialize has to
 * run before the first click.
 */
using System;
using System.Linq;
using UnityEngine;

internal class ButtonSequence : MonoBehaviour
{
    public bool Designing;
    public int Min;

    public bool Looping = true;
    public int Max = 5;
    public int AlwaysEnable = 3;
    public ButtonOverride[] buttons;
    public Color[] changeColors;
    internal int[] Values;
    internal Action<int[]> OnClickedAction;
    private bool wasAwake;
    internal bool wasInit;

    #region Awake

    internal void Awake()
    {
        if (MainManager.wasInit) AwakeManual();
    }

    internal void AwakeManual()
    {
        if (wasAwake) return;
        wasAwake = true;
        for (var i = 0; i < buttons.Length; i++)
        {
            var ind = i;
            if (buttons[i].DisableButtons) continue;
            buttons[i].onClick += () => { OnClicked(ind); };
        }
    }

    #endregion

    private void OnDisable()
    {
        wasInit = false;
    }

    private void OnClicked(int index)
    {
        if (Looping)
            SelLoopValue(index);
        else
            SetSequenceValue(index);
        if (OnClickedAction != null) OnClickedAction(Values);
    }

    internal void Initialize(int[] values, Color[] colors)
    {
        wasInit = true;
        Values = new int[values.Length];
        if (Looping)
        {
            for (var i = 0; i < values.Length; i++) SelLoopValue(i, values[i]);
            // colors indexes buttons directly, so it must not be longer than buttons.
            for (var i = 0; i < colors.Length; i++)
            {
                var newCol = ScriptExtensions.HSVChange(colors[i], -1, -1, -1, 1, 1, 1.5f);
                buttons[i].param[0].GetComponent<UnityEngine.UI.Image>().color = newCol;
                buttons[i].param[1].GetComponent<UnityEngine.UI.Image>().color = newCol;
            }
        }
        else
        {
            // Only values[0] is used, although Values is sized to values.Length.
            SetSequenceValue(values[0]);
        }
    }

    internal void SetSequenceValue(int value)
    {
        Values[0] = MathFix.Clamp(value, Min, Max);
        for (var i = 0; i < buttons.Length; i++)
        {
            var nav = buttons[i].button.colors;
            nav.normalColor = changeColors[Values[0] < i ? 0 : 1];
            buttons[i].button.colors = nav;
        }
    }

    internal void SelLoopValue(int index, int value = -1)
    {
        if (Values == null || Values.Length == 0)
        {
            Debug.Log("ButtonSequence Values Not Initialized");
            Values = new int[buttons.Length];
        }
        if (value == -1)
        {
            if (Designing)
            {
                // Designing mode counts down and wraps: with Max 5 the sequence is 2, 1, 0, 5.
                // Normal mode counts up from 0 to 5 and then back to 0.
                Values[index]--;
                if (Values[index] == -1)
                    Values[index] = Max;
            }
            else
            {
                Values[index] = (Values[index] + 1) % (Max + 1);
            }

            // If fewer than AlwaysEnable entries are still positive, the clicked entry is forced
            // back up. With AlwaysEnable 3 and exactly three positive entries, wrapping one of
            // them to 0 sets it to 1 instead, or to Max in designing mode.
            if (Values.Count(v => v > 0) < AlwaysEnable)
            {
                if (Designing)
                    Values[index] = Max;
                else
                    Values[index] = 1;
            }
        }
        else
        {
            Values[index] = value;
        }

        // The clamp also applies to values passed in explicitly. The fill is value divided by Max,
        // so 3 of 5 gives 0.6.
        Values[index] = MathFix.Clamp(Values[index], Min, Max);
        if (buttons[index].param.Length > 0)
            buttons[index].param[0].GetComponent<UnityEngine.UI.Image>().fillAmount = (float) Values[index] / Max;
    }
}
