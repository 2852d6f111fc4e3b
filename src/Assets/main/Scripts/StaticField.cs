using UnityEngine;

// Class for implementing static instance
public class StaticField<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _get;

    internal static bool init = false;

    public static T get
    {
        get { return _get; }
    }

    public static T instance => _get;
    public static T Instance => _get;
    public static T I => _get;

    /// <summary>
    /// Subclasses that override this must call the base, or the slot stays unset.
    /// </summary>
    public virtual void Awake()
    {
        Initialize(this);
    }

    internal void Initialize(StaticField<T> ob)
    {
        // A later Awake overwrites the slot; if the component is not a T, the `as` gives null but
        // init is still set to true.
        _get = ob as T;
        init = true;
    }
}
