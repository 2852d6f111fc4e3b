// The adventure poles and their levels, found by pole name.
using System.Collections.Generic;
using UnityEngine;

class ScriptableMaps : ScriptableObject
{
    public PoleData[] poles = new PoleData[0];
    internal Dictionary<string, PoleData> _GetPole = new Dictionary<string, PoleData>();

    internal PoleData GetPole(string poleName)
    {
        return _GetPole[poleName];
    }
}
