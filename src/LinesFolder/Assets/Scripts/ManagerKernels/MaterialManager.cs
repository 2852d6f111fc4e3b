/*
 * Holds an inspector-editable list of materials and also runs in edit mode.
 */
using UnityEngine;
using System.Collections.Generic;


[ExecuteInEditMode]
sealed class MaterialManager : MonoBehaviour
{
    public List<Material> _TimeMats = new List<Material>();
}
