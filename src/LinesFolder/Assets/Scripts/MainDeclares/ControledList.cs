// A list that can be changed while it is being walked: ForeachGet walks a snapshot.
using System.Collections.Generic;

class ControledList<T>
{
    readonly List<T> list = new List<T>();

    internal void Add(T item)
    {
        list.Add(item);
    }

    internal bool Remove(T item)
    {
        return list.Remove(item);
    }

    internal bool Contains(T item)
    {
        return list.Contains(item);
    }

    internal T[] ForeachGet()
    {
        return list.ToArray();
    }
}
