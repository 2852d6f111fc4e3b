/*
 * Pushes two float values into two named shader properties of one material every frame, in edit
 * mode too; property IDs are cached in Awake and recomputed by OnValidate.
 */
using UnityEngine;

[ExecuteInEditMode]
class MaterialAnimator : MonoBehaviour
{
    public Material materials;
    public string PropNamess1, PropNamess2;
    public float PropValues1, PropValues2;
    int[] PropHash;

    private void Awake()
    {
        PropHash = new int[2];
        PropHash[0] = PropNamess1 == null ? -1 : Shader.PropertyToID(PropNamess1);
        PropHash[1] = PropNamess2 == null ? -1 : Shader.PropertyToID(PropNamess2);
    }
    private void OnValidate()
    {
        Awake();
    }
    void Update()
    {
        if (materials == null) return;
        materials.SetFloat(PropHash[0], PropValues1);
        materials.SetFloat(PropHash[1], PropValues2);
    }
}
