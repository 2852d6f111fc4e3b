/*
 * Keeps one selected index among a row of buttons. AwakeManual wires the click handlers once. A
 * click on an interactable button stores the index through SetValue, fires onClick and asks the
 * menu manager to refresh its windows. SetValue activates param[0] of the chosen button and
 * deactivates it on all the others. SetInteractable moves the selection back to 0 when the
 * selected button is disabled.
 */
using System;
using UnityEngine;

internal class ButtonSelector : MonoBehaviour
{
    public ButtonOverride[] buttons;
    internal bool wasInit;
    internal Action<int> onClick;
    private bool wasAwake;

    internal int Value { get; private set; }

    internal void AwakeManual()
    {
        if (wasAwake) return;
        wasAwake = true;
        for (var i = 0; i < buttons.Length; i++)
        {
            // ind copies i so that each lambda captures its own index instead of the one loop
            // variable shared by every iteration.
            var ind = i;
            if (buttons[i].DisableButtons) continue;
            buttons[i].onClick += () => { OnClicked(ind); };
        }
    }

    private void OnDisable()
    {
        wasInit = false;
    }

    internal void OnClicked(int index)
    {
        if (!buttons[index].interactable) return;
        SetValue(index);

        if (onClick != null) onClick(index);
        MenuManager.instance.RefreshWindows();
    }

    internal void SetValue(int value)
    {
        wasInit = true;
        Value = value;

        for (var i = 0; i < buttons.Length; i++)
            buttons[i].param[0].SetActiveFix(i == value);
    }

    internal void SetInteractable(int ind, bool val)
    {
        buttons[ind].interactable = val;
        // Disabling any button other than the selected one leaves Value unchanged.
        if (Value == ind && !buttons[ind].interactable) SetValue(0);
    }
}
