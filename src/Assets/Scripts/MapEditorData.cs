// What the map editor adds to a map: whether the level can be lost, the dots limit and the placed dot types (per column).
using System;
using System.Linq;
using UnityEngine;

[Serializable]
class MapEditorData : IEquatable<MapEditorData>
{
    [SerializeField] internal bool EnableLost = true;
    [SerializeField] internal int DotCount = -1;
    [SerializeField] internal int[][] DotType;

    public bool Equals(MapEditorData other)
    {
        if (other == null || EnableLost != other.EnableLost || DotCount != other.DotCount)
            return false;
        if (DotType == null || other.DotType == null)
            return DotType == other.DotType;
        if (DotType.Length != other.DotType.Length)
            return false;
        for (int x = 0; x < DotType.Length; x++)
            if (!DotType[x].SequenceEqual(other.DotType[x]))
                return false;
        return true;
    }

    internal MapEditorData Clone(int width)
    {
        MapEditorData copy = (MapEditorData)MemberwiseClone();
        if (DotType != null)
        {
            copy.DotType = new int[width][];
            for (int x = 0; x < width; x++)
                copy.DotType[x] = DotType[x].ToArray();
        }
        return copy;
    }
}
