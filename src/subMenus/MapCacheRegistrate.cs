// Keeps the objects the map editor's world generation spawns, so the editor can destroy them on rebuild and close.
using System;
using System.Collections.Generic;
using UnityEngine;

class MapCacheRegistrate : MonoBehaviour, IRegistrateAdapter
{
    /// <summary>
    /// Each registered object is a key with a null action. Registering the same object again still
    /// leaves one entry.
    /// </summary>
    internal readonly Dictionary<GameObject, Action> m_otherDic = new Dictionary<GameObject, Action>();
    Transform _TransformPoolParent;

    public float cellScale { get; set; }

    public Transform TransformPoolParent
    {
        get
        {
            return _TransformPoolParent;
        }
    }

    /// <summary>
    /// Any previous pool parent is destroyed with its children before a new empty one is made under
    /// this object.
    /// </summary>
    public void CreateTransformPoolParent()
    {
        if (_TransformPoolParent)
            Destroy(_TransformPoolParent.gameObject);
        GameObject newT = new GameObject("_transformPool");
        newT.transform.SetParent(transform, false);
        _TransformPoolParent = newT.transform;
    }

    public void RegistrateObject(GameObject e)
    {
        // Removing first means a repeat registration does not throw on a duplicate key.
        m_otherDic.Remove(e);
        m_otherDic.Add(e, null);
    }

    public void RegistrateEntity(Entity e)
    {
        RegistrateObject(e.gameObject);
    }
}
