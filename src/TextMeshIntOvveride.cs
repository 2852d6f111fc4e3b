// A world-space TextMesh counter that holds and shows an int (also on its additional copies).
using UnityEngine;

internal class TextMeshIntOvveride : MonoBehaviour
{
    public TextMesh textMesh;
    public TextMesh[] __AddtextObject = new TextMesh[0];
    public GameObject ___textObject;
    private int value;

    /// <summary>
    /// The getter returns the stored int. The setter writes it to the main mesh and copies that
    /// string to every extra mesh.
    /// </summary>
    internal int text
    {
        get { return value; }
        set
        {
            this.value = value;
            textMesh.text = value.ToString();
            foreach (var item in __AddtextObject)
                item.text = textMesh.text;
        }
    }
}
