/*
 * Debug toggles that hide groups of scene objects or effects and bring them back on the next call.
 * Each list doubles as the toggle state: while it is null nothing is hidden, so a call builds it
 * from matching objects that are active right then and deactivates them. The next call reactivates
 * the entries that still exist and sets the list back to null. Two methods also flip static
 * switches on Dot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

class DebugDisabler : MonoBehaviour
{
    List<GameObject> disabledAdditive;
    List<GameObject> disabledScreen;
    List<GameObject> disabledUiAdditive;
    List<GameObject> disabledUiOverlay;
    List<Shadow> disabledOutlines;
    List<GameObject> disabledTile;
    List<GameObject> disabledCanvas;

    public void OpenButtons()
    {
        gameObject.SetActive(!gameObject.activeSelf);
    }

    /// <summary>
    /// Flips Dot.EnableRotationAllDots on every call, whether this call hides or restores the
    /// sprites.
    /// </summary>
    public void DisalbeAllSprtOver()
    {
        Dot.EnableRotationAllDots = !Dot.EnableRotationAllDots;
        if (disabledAdditive == null)
        {
            disabledAdditive = new List<GameObject>();
            // Only objects active now are recorded, so restoring does not switch on objects that
            // were already off.
            foreach (var sprt in ScriptExtensions.FindObjectsOfTypeAll<SpriteRenderer>().Where(s => s.sharedMaterial.shader.name.Contains("Sprites - Additive Overlay")))
                if (sprt.gameObject.activeSelf)
                {
                    disabledAdditive.Add(sprt.gameObject);
                    sprt.gameObject.SetActive(false);
                }

            // This pass matches any shader name containing "add" once lowercased; objects the
            // first pass matched are already inactive, so the activeSelf test keeps them from
            // being added twice.
            foreach (var sprt in ScriptExtensions.FindObjectsOfTypeAll<SpriteRenderer>().Where(s => s.sharedMaterial.shader.name.ToLower().Contains("add")))
                if (sprt.gameObject.activeSelf)
                {
                    disabledAdditive.Add(sprt.gameObject);
                    sprt.gameObject.SetActive(false);
                }

        }
        else
        {
            foreach (var sprt in disabledAdditive)
            {
                // Unity's overloaded bool check skips entries whose objects have been destroyed
                // since they were hidden.
                if (!sprt) continue;
                sprt.SetActive(true);
            }
            disabledAdditive = null;
        }

        if (disabledScreen == null)
        {
            disabledScreen = new List<GameObject>();
            // These shader names also contain "add" once lowercased, so objects the passes above
            // deactivated fail the activeSelf test and are not recorded here.
            foreach (var sprt in ScriptExtensions.FindObjectsOfTypeAll<SpriteRenderer>().Where(s => s.sharedMaterial.shader.name.Contains("Sprites - Additive Screen")))
                if (sprt.gameObject.activeSelf)
                {
                    disabledScreen.Add(sprt.gameObject);
                    sprt.gameObject.SetActive(false);
                }
        }
        else
        {
            foreach (var sprt in disabledScreen)
            {
                if (!sprt) continue;
                sprt.SetActive(true);
            }
            disabledScreen = null;
        }
    }

    /// <summary>
    /// Uses the same toggle scheme for UI Images whose material shader name contains the additive
    /// or overlay text.
    /// </summary>
    public void DisalbeAlluiAdd()
    {
        if (disabledUiAdditive == null)
        {
            disabledUiAdditive = new List<GameObject>();
            foreach (var img in ScriptExtensions.FindObjectsOfTypeAll<Image>().Where(s => s.material != null && s.material.shader.name.Contains("UI - Additive")))
                if (img.gameObject.activeSelf)
                {
                    disabledUiAdditive.Add(img.gameObject);
                    img.gameObject.SetActive(false);
                }

        }
        else
        {
            foreach (var sprt in disabledUiAdditive)
            {
                if (!sprt) continue;
                sprt.SetActive(true);
            }
            disabledUiAdditive = null;
        }

        if (disabledUiOverlay == null)
        {
            disabledUiOverlay = new List<GameObject>();
            foreach (var img in ScriptExtensions.FindObjectsOfTypeAll<Image>().Where(s => s.material != null && s.material.shader.name.Contains("UI - Overlay")))
                if (img.gameObject.activeSelf)
                {
                    disabledUiOverlay.Add(img.gameObject);
                    img.gameObject.SetActive(false);
                }
        }
        else
        {
            foreach (var sprt in disabledUiOverlay)
            {
                if (!sprt) continue;
                sprt.SetActive(true);
            }
            disabledUiOverlay = null;
        }
    }

    public void DisableDotPerlin()
    {
        Dot.DisablePerlin = !Dot.DisablePerlin;
    }

    public void DisableText()
    {
        if (disabledOutlines == null)
        {
            // Disables Outline components instead of deactivating objects; the list is typed
            // Shadow, the base class of Outline, and restoring sets enabled back to true.
            disabledOutlines = new List<Shadow>();
            foreach (var res in ScriptExtensions.FindObjectsOfTypeAll<Outline>())
                if (res.enabled)
                {
                    disabledOutlines.Add(res);
                    res.enabled = false;
                }

        }
        else
        {
            foreach (var res in disabledOutlines)
            {
                if (!res) continue;
                res.enabled = true;
            }
            disabledOutlines = null;
        }
    }

    public void DisalbeTile()
    {
        if (disabledTile == null)
        {
            disabledTile = new List<GameObject>();
            // The name match is case sensitive and takes any Transform whose name contains "tile";
            // children of a matched object keep their own activeSelf, so they are recorded as well
            // when they match.
            foreach (var sprt in ScriptExtensions.FindObjectsOfTypeAll<Transform>().Where(s => s.name.Contains("tile")))
                if (sprt.gameObject.activeSelf)
                {
                    disabledTile.Add(sprt.gameObject);
                    sprt.gameObject.SetActive(false);
                }

        }
        else
        {
            foreach (var sprt in disabledTile)
            {
                if (!sprt) continue;
                sprt.SetActive(true);
            }
            disabledTile = null;
        }
    }

    public void DisalbeCanvas()
    {
        if (disabledCanvas == null)
        {
            disabledCanvas = new List<GameObject>();
            // Selects objects only by the name prefix "UI (", whatever components they carry.
            foreach (var canv in ScriptExtensions.FindObjectsOfTypeAll<Transform>().Where(s => s.name.StartsWith("UI (")))
                if (canv.gameObject.activeSelf)
                {
                    disabledCanvas.Add(canv.gameObject);
                    canv.gameObject.SetActive(false);
                }

        }
        else
        {
            foreach (var canv in disabledCanvas)
            {
                if (!canv) continue;
                canv.SetActive(true);
            }
            disabledCanvas = null;
        }
    }
}
