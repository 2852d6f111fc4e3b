// Stand-in for the Unity player's frame loop (Unity engine, host API): sends the messages, runs coroutines and destroys, and lists the scene.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		internal static readonly List<GameObject> gameObjects = new List<GameObject>();

		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();

		internal static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();

		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> messages = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

		// Roots the host holds as project assets (prefabs, art): not scene objects.
		public static readonly List<GameObject> AssetRoots = new List<GameObject>();

		public static GameObject[] AllObjects
		{
			get { return gameObjects.Where(go => !go.destroyed && !IsAsset(go.transform)).ToArray(); }
		}

		static bool IsAsset(Transform t)
		{
			while (t.parent != null)
				t = t.parent;
			return AssetRoots.Contains(t.gameObject);
		}

		public static GameObject[] Roots
		{
			get { return gameObjects.Where(go => !go.destroyed && go.transform.parent == null).ToArray(); }
		}

		public static void RunFrame()
		{
			Time.BeginFrame();
			MonoBehaviour[] all = behaviours.ToArray();
			foreach (MonoBehaviour mb in all)
				if (!mb.started && mb.onEnableSent && !mb.destroyed)
				{
					mb.started = true;
					Send(mb, "Start");
				}
			// FixedUpdate runs exactly once per frame here; Unity runs it zero or more times per
			// frame on a fixed timestep.
			Broadcast(all, "FixedUpdate");
			Broadcast(all, "Update");
			foreach (MonoBehaviour mb in all)
				if (mb.coroutines.Count > 0 && !mb.destroyed && mb.gameObject.activeCached)
					foreach (Coroutine co in mb.coroutines.ToArray())
					{
						if (co.lastFrame != Time.frameCount)
							co.Step();
						if (co.done)
							mb.coroutines.Remove(co);
					}
			Animator.Advance();
			Broadcast(all, "LateUpdate");
			while (pendingDestroy.Any(p => p.Value <= Time.time))
			{
				var due = pendingDestroy.Where(p => p.Value <= Time.time).ToArray();
				pendingDestroy.RemoveAll(p => p.Value <= Time.time);
				foreach (var pending in due)
					DestroyNow(pending.Key);
			}
			gameObjects.RemoveAll(go => go.destroyed);
			behaviours.RemoveAll(mb => mb.destroyed);
			Input.EndFrame();
		}

		public static void Reset()
		{
			foreach (GameObject go in gameObjects)
			{
				go.destroyed = true;
				go.activeCached = false;
				foreach (Component c in go.components)
					c.destroyed = true;
			}
			gameObjects.Clear();
			AssetRoots.Clear();
			behaviours.Clear();
			pendingDestroy.Clear();
			Time.Reset();
			Input.EndFrame();
			Application.Reset();
			PlayerPrefs.Unload();
		}

		static void Broadcast(MonoBehaviour[] all, string message)
		{
			foreach (MonoBehaviour mb in all)
				if (mb.started && mb.onEnableSent && !mb.destroyed)
					Send(mb, message);
		}

		internal static void Activate(MonoBehaviour mb)
		{
			if (!mb.awoken)
			{
				mb.awoken = true;
				Send(mb, "Awake");
			}
			if (mb.m_Enabled && !mb.onEnableSent && !mb.destroyed && mb.gameObject.activeCached)
			{
				mb.onEnableSent = true;
				Send(mb, "OnEnable");
			}
		}

		internal static void Deactivate(MonoBehaviour mb)
		{
			if (!mb.gameObject.activeCached)
				mb.coroutines.Clear();
			if (mb.onEnableSent)
			{
				mb.onEnableSent = false;
				Send(mb, "OnDisable");
			}
		}

		internal static void DestroyNow(Object obj)
		{
			// Transforms are silently skipped; Unity refuses to destroy a Transform and logs an
			// error.
			if (obj == null || obj is Transform)
				return;
			if (obj is GameObject go)
			{
				var tree = go.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToArray();
				foreach (GameObject g in tree)
				{
					g.activeCached = false;
					foreach (Component c in g.components.ToArray())
						if (c is MonoBehaviour mb)
							Deactivate(mb);
				}
				foreach (GameObject g in tree)
					foreach (Component c in g.components.ToArray())
						Finish(c);
				foreach (GameObject g in tree)
					g.destroyed = true;
				Transform parent = go.transform.m_Parent;
				if (parent != null)
					parent.children.RemoveAll(t => ReferenceEquals(t, go.transform));
			}
			else if (obj is Component component)
			{
				if (component is MonoBehaviour mb)
					Deactivate(mb);
				Finish(component);
				component.gameObject.components.RemoveAll(c => ReferenceEquals(c, component));
			}
			else
				obj.destroyed = true;
		}

		static void Finish(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				mb.coroutines.Clear();
				if (mb.awoken)
					Send(mb, "OnDestroy");
			}
			c.destroyed = true;
		}

		internal static bool Send(MonoBehaviour target, string message)
		{
			MethodInfo method = FindMessage(target.GetType(), message);
			if (method == null)
				return false;
			try
			{
				// The return value is dropped, so a Start declared as IEnumerator is not run as a
				// coroutine, unlike Unity.
				method.Invoke(target, null);
			}
			catch (TargetInvocationException ex)
			{
				Debug.LogException(ex.InnerException ?? ex);
			}
			return true;
		}

		static MethodInfo FindMessage(Type type, string message)
		{
			var key = new KeyValuePair<Type, string>(type, message);
			MethodInfo method;
			if (messages.TryGetValue(key, out method))
				return method;
			for (Type t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			messages[key] = method;
			return method;
		}
	}
}
