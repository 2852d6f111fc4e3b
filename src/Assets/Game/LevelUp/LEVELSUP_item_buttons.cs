/*
 * One upgrade button: OnButton runs onButtonClick if one is set, and every frame the button is
 * interactable only while a handler is set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

internal class LEVELSUP_item_buttons : MonoBehaviour {
    public GameObject Active_o;
    public GameObject Complete_o;
    public Text BonusText;
    public Action onButtonClick;
    public ParticleSystem playParts;
    public OprtimizeButtons butt;

    public void OnButton() {
        if (onButtonClick != null) {
            onButtonClick();
        }
    }

    private void Update() {
        butt.interactable = onButtonClick != null;
    }
}
