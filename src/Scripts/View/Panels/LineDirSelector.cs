/*
 * Edits a MoveDirections flag set and a line length through four buttons. Button 0 steps the
 * length from 3 to 6 and wraps. Button 1 toggles horizontal and vertical together, button 2
 * toggles the diagonal flag, and button 3 toggles the zigzag flag. RefreshSprites then shows
 * exactly one object from each group to match the flags.
 */
using System;
using UnityEngine;

internal class LineDirSelector : MonoBehaviour
{
    [Header("0-off ... 3-on")] public GameObject[] Fdirs;
    [Header("0-off ... 3-on")] public GameObject[] Sdirs;
    [Header("0-off ... 3-on")] public GameObject[] Stripe;
    public ButtonOverride[] buttons;
    public TextToIntOverride LineLength_text;
    internal Action<int[]> OnClickedAction;
    private bool wasAwake;
    internal bool wasInit;

    internal MoveDirections currentDir;

    internal void Awake()
    {
        if (MainManager.wasInit) AwakeManual();
        // The length text's Animator is disabled whether or not the handlers are wired here.
        LineLength_text.GetComponent<Animator>().enabled = false;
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

    internal bool interactable
    {
        // The getter reports only the first button, while the setter applies to every button.
        get { return buttons[0].interactable; }

        set
        {
            foreach (var buttonOverride in buttons) buttonOverride.interactable = value;
        }
    }

    private void OnDisable()
    {
        wasInit = false;
    }

    private void OnClicked(int index)
    {
        var C = (int)currentDir;
        // Hor = 1, Ver = 2, Dia = 4, Zig = 8;
        switch (index)
        {
            case 0:
                // The length wraps from 7 back to 3. A value set above 6 from outside also wraps
                // on the next click.
                LineLength_text.text++;
                if (LineLength_text.text > 6) LineLength_text.text = 3;
                break;
            case 1:
                // Both flags are set unless both are already on, in which case they are cleared.
                // Diagonal is then forced on. For example, C = 3 becomes 0 and then 4.
                if ((C & 2) == 0 || (C & 1) == 0)
                    C |= 3;
                else
                    C &= ~3;

                if ((C & 4) == 0) C |= 4;

                break;
            case 2:
                if ((C & 4) == 0)
                    C |= 4;
                else
                    C &= ~4;

                // Turning diagonal off with no line flag set brings horizontal and vertical back,
                // so C = 4 becomes 0 and then 3.
                if ((C & 2) == 0 && (C & 1) == 0) C |= 3;

                break;
            case 3:
                if ((C & 8) == 0)
                    C |= 8;
                else
                    C &= ~8;
                break;
        }
        currentDir = (MoveDirections) C;
        RefreshSprites();
    }

    private void RefreshSprites()
    {
        // Hor = 1, Ver = 2, Dia = 4, Zig = 8;
        for (var i = 0; i < 4; i++) Fdirs[i].SetActive((((int) currentDir & 3) == i));
        for (var i = 0; i < 2; i++) Sdirs[i].SetActive((((int) currentDir & 4) == 4 * i));
        for (var i = 0; i < 2; i++) Stripe[i].SetActive((((int) currentDir & 8) == 8 * i));
    }

    internal void SetValue(MoveDirections moveDIr)
    {
        wasInit = true;
        currentDir = moveDIr;
        RefreshSprites();
    }

    internal int LineLength => LineLength_text.text;

    internal void SetLineLength(int length)
    {
        LineLength_text.text = length;
    }
}
