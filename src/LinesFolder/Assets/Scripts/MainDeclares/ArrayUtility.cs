// Helpers that grow, shrink and search plain arrays in place (by ref).
using System;
using System.Collections.Generic;

/// <summary>
/// Every method that changes an array takes it by ref and replaces it with a new array, so other
/// references still see the old contents.
/// </summary>
static class ArrayUtility
{
    /// <summary>
    /// Grows the array by one slot per call and puts item last, so building a long array this way
    /// copies it on each call.
    /// </summary>
    internal static void Add<T>(ref T[] array, T item)
    {
        Array.Resize(ref array, array.Length + 1);
        array[array.Length - 1] = item;
    }

    internal static void AddRange<T>(ref T[] array, T[] items)
    {
        int start = array.Length;
        Array.Resize(ref array, start + items.Length);
        Array.Copy(items, 0, array, start, items.Length);
    }

    /// <summary>
    /// index may range from 0 to Length: for {a,b}, Insert at 1 copies a, places x, then shifts b
    /// along to give {a,x,b}.
    /// </summary>
    internal static void Insert<T>(ref T[] array, int index, T item)
    {
        T[] result = new T[array.Length + 1];
        Array.Copy(array, 0, result, 0, index);
        result[index] = item;
        Array.Copy(array, index, result, index + 1, array.Length - index);
        array = result;
    }

    /// <summary>
    /// index must lie within 0..Length-1; on an empty array the new length of -1 makes the
    /// allocation throw.
    /// </summary>
    internal static void RemoveAt<T>(ref T[] array, int index)
    {
        T[] result = new T[array.Length - 1];
        Array.Copy(array, 0, result, 0, index);
        Array.Copy(array, index + 1, result, index, array.Length - index - 1);
        array = result;
    }

    /// <summary>
    /// Removes only the first element equal to item, and does nothing when it is absent.
    /// </summary>
    internal static void Remove<T>(ref T[] array, T item)
    {
        int index = IndexOf(array, item);
        if (index != -1)
            RemoveAt(ref array, index);
    }

    internal static void RemoveAll<T>(ref T[] array, Func<T, bool> match)
    {
        List<T> kept = new List<T>();
        foreach (T item in array)
            if (!match(item))
                kept.Add(item);
        array = kept.ToArray();
    }

    internal static void Clear<T>(ref T[] array)
    {
        array = new T[0];
    }

    internal static int IndexOf<T>(T[] array, T value)
    {
        return Array.IndexOf(array, value);
    }

    internal static int IndexOf<T>(T[] array, Func<T, bool> match)
    {
        for (int i = 0; i < array.Length; i++)
            if (match(array[i]))
                return i;
        return -1;
    }

    internal static int[] IndexOfAll<T>(T[] array, Func<T, bool> match)
    {
        List<int> found = new List<int>();
        for (int i = 0; i < array.Length; i++)
            if (match(array[i]))
                found.Add(i);
        return found.ToArray();
    }

    /// <summary>
    /// Returns -1 for an empty array; ties keep the first position because only a strictly smaller
    /// value moves min, so {3,1,1} gives 1.
    /// </summary>
    internal static int IndexOfMin<T>(T[] array) where T : IComparable<T>
    {
        int min = -1;
        for (int i = 0; i < array.Length; i++)
            if (min == -1 || array[i].CompareTo(array[min]) < 0)
                min = i;
        return min;
    }

    /// <summary>
    /// to is a position in the list after removal: for [a,b,c,d], MoveTo(0,2) removes a to get
    /// [b,c,d], then inserts it to give [b,c,a,d].
    /// </summary>
    internal static void MoveTo<T>(IList<T> list, int from, int to)
    {
        T item = list[from];
        list.RemoveAt(from);
        list.Insert(to, item);
    }

    /// <summary>
    /// to is exclusive and clipped to Length, and a to below from yields an empty array; for length
    /// 5, Take(3,10) returns elements 3 and 4.
    /// </summary>
    internal static T[] Take<T>(T[] array, int from, int to)
    {
        to = Math.Min(to, array.Length);
        T[] result = new T[Math.Max(0, to - from)];
        Array.Copy(array, from, result, 0, result.Length);
        return result;
    }
}
