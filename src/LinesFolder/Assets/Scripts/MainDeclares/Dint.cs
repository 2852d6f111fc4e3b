/*
 * A serializable integer score value that records whether it is a time and whether lower is
 * better. It converts to and from int and string, and it orders and compares by value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
struct Dint : IComparer<Dint>, IComparable<Dint>, IEquatable<Dint>, IEqualityComparer<Dint>
{
    /// <summary>
    /// Shared scratch value used by the int conversion. Dint is a struct, so each conversion
    /// returns its own copy and the results don't alias each other.
    /// </summary>
    static Dint converted;
    [SerializeField]
    internal bool LowerBest;
    [SerializeField]
    internal string ValueName;
    [SerializeField]
    internal int value;
    [SerializeField]
    internal bool time;
    public static implicit operator string(Dint inVal)
    {
        return inVal.ToString();
    }
    public static implicit operator int(Dint inVal)
    {
        return inVal.value;
    }
    /// <summary>
    /// A converted int gets an empty name, time false and LowerBest true.
    /// </summary>
    public static implicit operator Dint(int inVal)
    {
        converted.Set(string.Empty, inVal, false, true);
        return converted;
    }
    internal Dint m_setvalue(int val)
    {
        value = val;
        return this;
    }
    internal void Set(string valuename, int val, bool isTime, bool lowerBest)
    {
        ValueName = valuename;
        value = val;
        time = isTime;
        LowerBest = lowerBest;
    }
    /// <summary>
    /// Orders ascending by value alone and does not consult LowerBest. For example, 30 against 45
    /// gives -15.
    /// </summary>
    public int Compare(Dint x, Dint y)
    {
        return x.value - y.value;
    }
    public int CompareTo(Dint other)
    {
        return Compare(this, other);
    }
    public bool Equals(Dint other)
    {
        return Equals(this, other);
    }
    /// <summary>
    /// -1 marks "no value" and prints "-". Time values go through TextManager's FloatToTime, and
    /// other values print as plain integers, so 125 prints "125".
    /// </summary>
    public override string ToString()
    {
        return value == -1 ? "-" : time ? StaticField<TextManager>.get.FloatToTime(value) : value.ToString();
    }
    /// <summary>
    /// Equality looks only at value and time, ignoring name and LowerBest, which matches
    /// GetHashCode returning the value.
    /// </summary>
    public bool Equals(Dint x, Dint y)
    {
        return (x.value == y.value) && (x.time == y.time);

    }
    public int GetHashCode(Dint obj)
    {
        return obj.value;
    }
}
