/*
 * Base for popup windows whose confirm and close actions call callbacks set by the opener; the two
 * subclasses add a text or input fields.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

class WindowText : WindowCustom {
    public Text text;
    public GameObject[] addGo;
}

class WindowPassword : WindowCustom {
    public InputField[] inputs;

}
class WindowCustom : MonoBehaviour {
    internal Action OnConform;
    internal Action OnClose;

    /// <summary>
    /// Nothing happens if no callback was set.
    /// </summary>
    public void Close() {
        if (OnClose != null)
            OnClose();
    }

    public void Conform() {
        if (OnConform != null)
            OnConform();
    }
}
