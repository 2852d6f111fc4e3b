// Stand-in for UnityEngine.Object (Unity engine): identity, name, Instantiate with deep clone, Destroy with the "destroyed == null" rule.
namespace UnityEngine
{
	public class Object
	{
		static int nextInstanceID;

		readonly int instanceID = ++nextInstanceID;

		string m_Name;

		internal bool destroyed;

		public virtual string name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		public int GetInstanceID()
		{
			return instanceID;
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Clone(original, null, false, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return Instantiate(original, parent, false);
		}

		public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
		{
			return (T)Cloner.Clone(original, parent, instantiateInWorldSpace, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return Instantiate(original, position, rotation, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Cloner.Clone(original, parent, true, t => { t.position = position; t.rotation = rotation; });
		}

		public static void Destroy(Object obj, float t = 0f)
		{
			if (obj != null)
				PlayerLoop.pendingDestroy.Add(new System.Collections.Generic.KeyValuePair<Object, float>(obj, Time.time + t));
		}

		public static void DestroyImmediate(Object obj)
		{
			PlayerLoop.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			// Any object's GameObject is marked here, root or not, while Unity warns and keeps
			// nothing for a non-root one; SceneManager.LoadScene here checks only roots.
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null)
				go.dontDestroyOnLoad = true;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public override bool Equals(object other)
		{
			return other is Object o ? this == o : other == null && this == null;
		}

		public override int GetHashCode()
		{
			return instanceID;
		}

		static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.destroyed;
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = IsNull(x), yNull = IsNull(y);
			return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public static implicit operator bool(Object exists)
		{
			return !IsNull(exists);
		}
	}
}
