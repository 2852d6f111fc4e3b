// Integer grid coordinate with the game's direction tables.
using System;
using System.Collections.Generic;

[Serializable]
struct VectorI : IEquatable<VectorI>, IComparable<VectorI>
{
    public int x;
    public int y;

    public VectorI(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public void Set(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public static VectorI zero { get { return new VectorI(0, 0); } }
    public static VectorI up { get { return new VectorI(0, 1); } }
    public static VectorI down { get { return new VectorI(0, -1); } }
    public static VectorI left { get { return new VectorI(-1, 0); } }
    public static VectorI right { get { return new VectorI(1, 0); } }

    /// <summary>
    /// These direction tables start empty, and nothing here fills them.
    /// </summary>
    internal static Dictionary<VectorI, VectorI[]> Dirs = new Dictionary<VectorI, VectorI[]>();
    internal static List<VectorI[]> DirsKeys = new List<VectorI[]>();
    internal static List<VectorI[]> DirsNegativeOnlyKeys = new List<VectorI[]>();
    internal static VectorI[] SeparateDirsKeys = new VectorI[0];
    internal static readonly VectorI[] EmptyDirs = new VectorI[0];
    /// <summary>
    /// This holds the cell itself, then its four side neighbours clockwise from up: (0,0), (0,1),
    /// (1,0), (0,-1), (-1,0).
    /// </summary>
    internal static VectorI[] CROSS_DIR_5 = { zero, up, right, down, left };
    /// <summary>
    /// This holds the cell itself, then all eight neighbours clockwise from up. For example, up +
    /// right is (1,1) and down + left is (-1,-1).
    /// </summary>
    internal static VectorI[] CROSS_DIR_9 = { zero, up, up + right, right, right + down, down, down + left, left, left + up };

    public static VectorI operator +(VectorI a, VectorI b)
    {
        return new VectorI(a.x + b.x, a.y + b.y);
    }

    public static bool operator ==(VectorI a, VectorI b)
    {
        return a.x == b.x && a.y == b.y;
    }

    public static bool operator !=(VectorI a, VectorI b)
    {
        return a.x != b.x || a.y != b.y;
    }

    public bool Equals(VectorI other)
    {
        return x == other.x && y == other.y;
    }

    public override bool Equals(object obj)
    {
        return obj is VectorI && Equals((VectorI)obj);
    }

    public override int GetHashCode()
    {
        // This mixes both coordinates so that Dirs can key on them. For example, (1,2) gives 397 ^
        // 2 = 399. The multiply wraps silently for very large x.
        return (x * 397) ^ y;
    }

    public int CompareTo(VectorI other)
    {
        // This sorts by x first and uses y only to break ties, so (0,5) comes before (1,0).
        return x != other.x ? x.CompareTo(other.x) : y.CompareTo(other.y);
    }
}
