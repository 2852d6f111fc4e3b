/*
 * Stores one map sprite, packing its align (low 4 bits), destroyable flag (bit 5) and direction
 * (bits 6–7) into the byte SA next to a sprite-name index and a colour; equality compares SA, C
 * and ApproxyID, and cloning is memberwise.
 */
using System;
using UnityEngine;

using SpriteAlignConstJoin = System.Int32;

[Serializable]
internal class MapSprite : IEquatable<MapSprite>, ICloneable
{
    [SerializeField] byte SA;
    [SerializeField] internal byte ApproxyID;
    [NonSerialized] internal MapTile targetToWorldObject;

    internal MapSprite(int align, byte approxyId, bool isDestroy, Color c)
    {
        SpriteAllign = (byte)align;
        ApproxyID = approxyId;
        IsDestroyable = isDestroy;
        C = c;
    }

    [SerializeField] internal FixedColor C = Color.white;
    internal string ApproxyIDToName(Map map)
    {
        return map.IDToSkinSpriteName[ApproxyID];
    }

    internal byte SpriteAllign
    {
        get { return (byte)(SA & 15); }
        // Only the low 4 bits are kept, so align values run from 0 to 15. For example, align 3,
        // destroyable and direction 2 pack to 3 + 32 + 128 = 163.
        set { SA = (byte)((SA & ~15) | (value & 15)); }
    }
    internal bool IsDestroyable
    {
        get { return (SA & 32) != 0; }
        set
        {
            if (value)
                SA |= 32;
            else
                SA = (byte)(SA & ~32);
        }
    }
    internal int Direction
    {
        get { return (SA >> 6) & 3; }
        set { SA = (byte)((SA & ~(3 << 6)) | (value << 6)); }
    }
    #region Clone 
    #region IEquatable<MapSprite>
    /// <summary>
    /// targetToWorldObject is not compared.
    /// </summary>
    public bool Equals(MapSprite other)
    {
        bool be = SA == other.SA;
        be &= C.Equals(other.C);
        be &= ApproxyID.Equals(other.ApproxyID);
        return be;
    }
    #endregion
    #region ICloneable
    public object Clone()
    {
        return MemberwiseClone();
    }
    #endregion
    #endregion
}
