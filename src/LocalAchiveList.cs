/*
 * ScriptableObject asset holding the serialized list of achievement definitions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
internal class LocalAchiveList : ScriptableObject
{
    [SerializeField]
    internal List<LocalAchive> localAchives = new List<LocalAchive>();
}
