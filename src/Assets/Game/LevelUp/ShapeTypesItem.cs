// One shape kind: per variant its bonus, its size and its cells as 8-wide bit masks (outline and fill).
using System;

[Serializable]
class ShapeTypesItem
{
    public string UniqueName;
    public int[] Bonuses = new int[0];
    public int[] SizeX = new int[0];
    public int[] SizeY = new int[0];
    public ulong[] Values = new ulong[0];
    public ulong[] ValuesFillAdd = new ulong[0];
}
