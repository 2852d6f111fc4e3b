// Sits on a pooled particle system and keeps the transform whose world scale the particles follow.
using UnityEngine;

internal class ParticsWorldScaler : MonoBehaviour
{
    internal Transform targetTrans;
}
