// Wraps a UI Button: its clicks call onClick, and keeps the parts the panels light up (param, texts, animators).
using System;
using UnityEngine;
using UnityEngine.UI;

internal class ButtonOverride : MonoBehaviour
{
    public Button button;
    public bool DisableButtons;
    public GameObject[] param = new GameObject[0];
    public Text[] texts = new Text[0];
    public AnimatorOverride[] animators = new AnimatorOverride[0];
    internal Action onClick;

    internal bool interactable
    {
        get { return button.interactable; }
        set { button.interactable = value; }
    }

    private void Awake()
    {
        if (!DisableButtons) button.onClick.AddListener(Click);
    }

    private void Click()
    {
        if (onClick != null) onClick();
    }
}
