// The free style players' name fields and dot skin pickers, filled from and read back into the active players.
using System;
using System.Linq;
using UnityEngine;

internal class PlayerNameSetter : MonoBehaviour
{
    public InpuFieldOverride[] nameInputs;
    public SkinSelection[] skinSelectors;
    internal bool WasInit;
    /// <summary>
    /// This counts the slots in use. It stays 0 until SetPlayerNames runs, so the two getters
    /// return empty arrays before then.
    /// </summary>
    private int count;

    internal bool interactable
    {
        set
        {
            foreach (var nameInput in nameInputs) nameInput.input.interactable = value;
        }
    }

    /// <summary>
    /// Disabling the panel marks it uninitialised, so the caller knows to fill it again when it
    /// reopens.
    /// </summary>
    private void OnDisable()
    {
        WasInit = false;
    }

    internal void SetPlayerNames(ActivePlayersSortData players)
    {
        WasInit = true;
        // Extra players beyond the available fields are dropped. For example, 4 players and 3
        // inputs give 3. skinSelectors is indexed alongside nameInputs.
        count = Math.Min(players.PlayersList.Length, nameInputs.Length);
        for (int i = 0; i < nameInputs.Length; i++)
        {
            nameInputs[i].gameObject.SetActive(i < count);
            skinSelectors[i].gameObject.SetActive(i < count);
            if (i >= count) continue;
            nameInputs[i].SetText(players.PlayersList[i].name);
            // Each selector gets its skin arrays only once. A skin is shown locked when
            // DisableSprite is set and the store's paid count is not 1.
            if (!skinSelectors[i].wasInit)
                skinSelectors[i].Initialize(StaticField<DotsSkinManager>.get.skinData.Select(s => s.sprite).ToArray(), null, StaticField<DotsSkinManager>.get.skinData.Select(s => s.DisableSprite && StaticField<Assets.Online.Store>.get.GetPaid(s.SkinName) != 1).ToArray(), StaticField<DotsSkinManager>.get.skinData.Select(s => s.scale).ToArray());
            skinSelectors[i].SetValue(players.PlayersList[i].dotSkin);
        }
    }

    internal string[] GetPlayerNames()
    {
        // Each name is passed through CheckPlayerName with its slot index, in the same order as
        // GetSkinsIndex.
        return nameInputs.Take(count).Select((n, i) => StaticField<SessionManager>.get.MenuStates.CheckPlayerName(n.input.text, i)).ToArray();
    }

    internal int[] GetSkinsIndex()
    {
        return skinSelectors.Take(count).Select(s => s.Value).ToArray();
    }
}
