// Stand-in for UnityEngine.GameObject (Unity engine): headless, no rendering; components, activation and hierarchy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();

		internal bool m_ActiveSelf = true;

		internal bool activeCached;

		internal bool dontDestroyOnLoad;

		public int layer;

		/// <summary>
		/// Any string is accepted, unlike Unity, which throws when a tag that is not defined is
		/// assigned.
		/// </summary>
		public string tag = "Untagged";

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			activeCached = true;
			foreach (Type type in components)
				AddComponent(type);
		}

		internal GameObject(string name, bool rect)
		{
			this.name = name;
			Attach(rect ? new RectTransform() : new Transform());
			PlayerLoop.gameObjects.Add(this);
		}

		public Transform transform
		{
			get { return (Transform)components[0]; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public bool activeSelf
		{
			get { return m_ActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get { return activeCached; }
		}

		public void SetActive(bool value)
		{
			if (destroyed || m_ActiveSelf == value)
				return;
			m_ActiveSelf = value;
			RefreshActive();
		}

		internal void RefreshActive()
		{
			Transform parent = transform.parent;
			bool now = !destroyed && m_ActiveSelf && (parent == null || parent.gameObject.activeCached);
			if (now == activeCached)
				return;
			activeCached = now;
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour mb && !mb.destroyed)
				{
					if (now)
						PlayerLoop.Activate(mb);
					else
						PlayerLoop.Deactivate(mb);
				}
			foreach (Transform child in transform.children.ToArray())
				child.gameObject.RefreshActive();
		}

		internal void Attach(Component c)
		{
			c.m_GameObject = this;
			components.Add(c);
			if (c is MonoBehaviour mb)
				PlayerLoop.behaviours.Add(mb);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(RectTransform) && !(transform is RectTransform))
			{
				RectTransform rect = new RectTransform();
				rect.m_GameObject = this;
				rect.TakeOver(transform);
				components[0] = rect;
				return rect;
			}
			if (typeof(Transform).IsAssignableFrom(componentType))
				return transform;
			Component c = (Component)Activator.CreateInstance(componentType, true);
			Attach(c);
			if (activeCached && c is MonoBehaviour mb)
				PlayerLoop.Activate(mb);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
				if (c is T found)
					return found;
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach (Component c in components)
				if (c is T found)
					list.Add(found);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			Collect(this, includeInactive, list);
			return list.ToArray();
		}

		static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
		{
			if (!includeInactive && !go.activeCached)
				return;
			foreach (Component c in go.components)
				if (c is T found)
					list.Add(found);
			foreach (Transform child in go.transform.children)
				Collect(child.gameObject, includeInactive, list);
		}

		public T GetComponentInParent<T>(bool includeInactive = false)
		{
			for (Transform t = transform; t != null; t = t.parent)
				if (includeInactive || t.gameObject.activeCached)
				{
					T found = t.gameObject.GetComponent<T>();
					if (found != null)
						return found;
				}
			return default(T);
		}
	}
}
