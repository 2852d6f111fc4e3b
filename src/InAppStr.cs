// The saved list of consumed in-app purchases (each entry a serialized consume record).
using System;
using UnityEngine;

[Serializable]
internal struct InAppStr {
    /// <summary>
    /// SerializeField makes Unity serialize strs even though the field is internal.
    /// </summary>
    [SerializeField]
    internal string[] strs;
}
