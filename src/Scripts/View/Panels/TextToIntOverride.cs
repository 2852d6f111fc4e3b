// A UI Text that holds and shows an int.
using UnityEngine.UI;

internal class TextToIntOverride : Text
{
    private int value;

    internal new int text
    {
        get { return value; }
        set
        {
            this.value = value;
            base.text = value.ToString();
        }
    }
}
