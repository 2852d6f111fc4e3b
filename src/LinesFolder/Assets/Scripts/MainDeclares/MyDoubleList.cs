// Ordered key/value pairs: reachable by position or by key, keys and values kept in two lists.
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Keys and values sit at the same index in two parallel lists, so anything that edits listKeys or
/// listValues directly must keep both the same length and order.
/// </summary>
class MyDoubleList<K, V> : IEnumerable<KeyValuePair<K, V>>
{
    internal List<K> listKeys = new List<K>();
    internal List<V> listValues = new List<V>();

    internal int Count
    {
        get { return listKeys.Count; }
    }

    internal KeyValuePair<K, V> this[int index]
    {
        get { return new KeyValuePair<K, V>(listKeys[index], listValues[index]); }
    }

    /// <summary>
    /// Finds the first matching key; a missing key gives IndexOf -1, which makes the list indexer
    /// throw. Add does not check for duplicates, so later pairs with the same key are unreachable
    /// here.
    /// </summary>
    internal V this[K key]
    {
        get { return listValues[listKeys.IndexOf(key)]; }
    }

    internal void Add(K key, V value)
    {
        listKeys.Add(key);
        listValues.Add(value);
    }

    internal void Insert(int index, K key, V value)
    {
        listKeys.Insert(index, key);
        listValues.Insert(index, value);
    }

    /// <summary>
    /// Only a pair matching both key and value is removed, and only the first such pair.
    /// </summary>
    internal bool Remove(K key, V value)
    {
        for (int i = 0; i < listKeys.Count; i++)
        {
            if (EqualityComparer<K>.Default.Equals(listKeys[i], key) && EqualityComparer<V>.Default.Equals(listValues[i], value))
            {
                listKeys.RemoveAt(i);
                listValues.RemoveAt(i);
                return true;
            }
        }
        return false;
    }

    internal bool ContainsKey(K key)
    {
        return listKeys.Contains(key);
    }

    internal void Clear()
    {
        listKeys.Clear();
        listValues.Clear();
    }

    /// <summary>
    /// Count is read on every step, so changes made while iterating are not detected and can skip
    /// or repeat pairs.
    /// </summary>
    public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
    {
        for (int i = 0; i < listKeys.Count; i++)
            yield return this[i];
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
