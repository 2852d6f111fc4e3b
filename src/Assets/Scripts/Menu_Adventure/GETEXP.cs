// The "+N EXP" popup on the adventure map: shown by Open, hides itself after showTime seconds.
using UnityEngine;
using UnityEngine.UI;

internal class GETEXP : MonoBehaviour
{
    public Text expText;
    public float showTime = 2f;
    private float time;

    internal void Open(int exp)
    {
        expText.text = "+" + exp + " " + StaticField<TextManager>.get.DAILY_EXP;
        time = 0;
        gameObject.SetActive(true);
    }

    private void Update()
    {
        time += Time.deltaTime;
        if (time >= showTime)
            gameObject.SetActive(false);
    }
}
