/*
 * Turns its own GameObject off whenever AnimComplete is called.
 */
using UnityEngine;
using UnityEngine.UI;

internal class NEWSHAPE : MonoBehaviour {
    public Text text;

    public void AnimComplete() {
        gameObject.SetActive(false);
    }
}
