using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

class DebugDisabler : MonoBehaviour
{
    List<GameObject> disabled;
    List<GameObject> disabled2;
    List<GameObject> disabled3;
    List<GameObject> disabled4;
    List<Shadow> disabled6;
    List<GameObject> disabledTile;
    List<GameObject> disabledCanvas;

    public void OpenButtons()
    {
        gameObject.SetActive(!gameObject.activeSelf);
    }

    public void DisalbeAllSprtOver()
    {
        Dot.EnableRotationAllDots = !Dot.EnableRotationAllDots;
        if (disabled == null)
        {
            disabled = new List<GameObject>();
            foreach (var sprt in ScriptExtensions.FindObjectsOfTypeAll<SpriteRenderer>().Where(s => s.sharedMaterial.shader.name.Contains("Sprites - Additive Overlay")))
                if (sprt.gameObject.activeSelf)
                {
                    disabled.Add(sprt.gameObject);
                    sprt.gameObject.SetActive(false);
                }

            foreach (var sprt in ScriptExtensions.FindObjectsOfTypeAll<SpriteRenderer>().Where(s => s.sharedMaterial.shader.name.ToLower().Contains("add")))
                if (sprt.gameObject.activeSelf)
                {
                    disabled.Add(sprt.gameObject);
                    sprt.gameObject.SetActive(false);
                }

        }
        else
        {
            foreach (var sprt in disabled)
            {
                if (!sprt) continue;
                sprt.SetActive(true);
            }
            disabled = null;
        }

        if (disabled2 == null)
        {
            disabled2 = new List<GameObject>();
            foreach (var sprt in ScriptExtensions.FindObjectsOfTypeAll<SpriteRenderer>().Where(s => s.sharedMaterial.shader.name.Contains("Sprites - Additive Screen")))
                if (sprt.gameObject.activeSelf)
                {
                    disabled2.Add(sprt.gameObject);
                    sprt.gameObject.SetActive(false);
                }
        }
        else
        {
            foreach (var sprt in disabled2)
            {
                if (!sprt) continue;
                sprt.SetActive(true);
            }
            disabled2 = null;
        }
    }

    public void DisalbeAlluiAdd()
    {
        if (disabled3 == null)
        {
            disabled3 = new List<GameObject>();
            foreach (var img in ScriptExtensions.FindObjectsOfTypeAll<Image>().Where(s => s.material != null && s.material.shader.name.Contains("UI - Additive")))
                if (img.gameObject.activeSelf)
                {
                    disabled3.Add(img.gameObject);
                    img.gameObject.SetActive(false);
                }

        }
        else
        {
            foreach (var sprt in disabled3)
            {
                if (!sprt) continue;
                sprt.SetActive(true);
            }
            disabled3 = null;
        }

        if (disabled4 == null)
        {
            disabled4 = new List<GameObject>();
            foreach (var img in ScriptExtensions.FindObjectsOfTypeAll<Image>().Where(s => s.material != null && s.material.shader.name.Contains("UI - Overlay")))
                if (img.gameObject.activeSelf)
                {
                    disabled4.Add(img.gameObject);
                    img.gameObject.SetActive(false);
                }
        }
        else
        {
            foreach (var sprt in disabled4)
            {
                if (!sprt) continue;
                sprt.SetActive(true);
            }
            disabled4 = null;
        }
    }

    public void DisableDotPerlin()
    {
        Dot.DisablePerlin = !Dot.DisablePerlin;
    }

    public void DisableText()
    {
        if (disabled6 == null)
        {
            disabled6 = new List<Shadow>();
            foreach (var res in ScriptExtensions.FindObjectsOfTypeAll<Outline>())
                if (res.enabled)
                {
                    disabled6.Add(res);
                    res.enabled = false;
                }

        }
        else
        {
            foreach (var res in disabled6)
            {
                if (!res) continue;
                res.enabled = true;
            }
            disabled6 = null;
        }
    }

    public void DisalbeTile()
    {
        if (disabledTile == null)
        {
            disabledTile = new List<GameObject>();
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
