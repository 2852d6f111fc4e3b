/*
 * Shows a tinted text label at a world position: Enable places and activates it, sets the text and
 * a font picked by index, and restarts its animation; Disable hides it.
 */
using UnityEngine;
using UnityEngine.UI;

internal class ScreenText : MonoBehaviour
{
    static int animHash = Animator.StringToHash("ANIM1");
    public Animator animator;
    public Text text;
    public Image image;
    public Font[] fonts;

    internal void Enable(Vector3 UIworldPosition, ref string strtext, Color color, int fontI = 0)
    {
        transform.position = UIworldPosition;
        gameObject.SetActiveFix(true);
        image.color = color;
        text.text = strtext;
        text.font = fonts[fontI];
        animator.Play(animHash, 0, 0);
    }

    public void Disable()
    {
        gameObject.SetActiveFix(false);
    }
}
