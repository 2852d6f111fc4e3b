// Stand-in for Unity's object cloning (Unity engine): copies a hierarchy and its serialized fields, remapping references inside the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
		static readonly Dictionary<Type, bool> plainStructCache = new Dictionary<Type, bool>();

		internal static Object Clone(Object original, Transform parent, bool worldSpace, Action<Transform> place)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			if (!(original is GameObject) && !(original is Component))
			{
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				map[original] = copy;
				CopyFields(original, copy, map);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject srcRoot = original as GameObject ?? ((Component)original).gameObject;
			var pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CloneTree(srcRoot, map, pairs);
			foreach (var pair in pairs)
				CopyFields(pair.Key, pair.Value, map);
			root.name = srcRoot.name + "(Clone)";
			root.m_ActiveSelf = false;
			Transform t = root.transform;
			if (place != null)
			{
				if (parent != null)
					t.SetParent(parent, false);
				place(t);
			}
			else if (worldSpace || parent == null)
			{
				t.localPosition = srcRoot.transform.position;
				t.localRotation = srcRoot.transform.rotation;
				if (parent != null)
					t.SetParent(parent, true);
			}
			else
				t.SetParent(parent, false);
			root.m_ActiveSelf = srcRoot.activeSelf;
			root.RefreshActive();
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject go = new GameObject(src.name, src.transform is RectTransform);
			go.layer = src.layer;
			go.tag = src.tag;
			go.m_ActiveSelf = src.m_ActiveSelf;
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.CopyLocal(src.transform);
			for (int i = 1; i < src.components.Count; i++)
			{
				Component from = src.components[i];
				Component to = (Component)Activator.CreateInstance(from.GetType(), true);
				if (from is Behaviour b)
					((Behaviour)to).m_Enabled = b.m_Enabled;
				go.Attach(to);
				map[from] = to;
				pairs.Add(new KeyValuePair<Component, Component>(from, to));
			}
			foreach (Transform child in src.transform.children)
				CloneTree(child.gameObject, map, pairs).transform.AttachTo(go.transform);
			return go;
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in FieldsOf(src.GetType()))
			{
				object value;
				if (TryCopy(f.GetValue(src), map, out value))
					f.SetValue(dst, value);
			}
		}

		static FieldInfo[] FieldsOf(Type type)
		{
			FieldInfo[] result;
			if (fieldCache.TryGetValue(type, out result))
				return result;
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && !t.IsValueType; t = t.BaseType)
			{
				bool engine = t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
				foreach (FieldInfo f in t.GetFields(Fields))
					if (!f.IsDefined(typeof(NonSerializedAttribute), false) && (engine || ((f.IsPublic || f.IsDefined(typeof(SerializeFieldAttribute), false)) && !f.IsInitOnly)))
						list.Add(f);
			}
			if (type.IsValueType)
				list.AddRange(type.GetFields(Fields));
			fieldCache[type] = result = list.ToArray();
			return result;
		}

		static bool IsPlainStruct(Type type)
		{
			bool plain;
			if (plainStructCache.TryGetValue(type, out plain))
				return plain;
			plainStructCache[type] = true;
			plain = true;
			foreach (FieldInfo f in type.GetFields(Fields))
				if (!(f.FieldType.IsPrimitive || f.FieldType.IsEnum || f.FieldType == typeof(string) || f.FieldType == typeof(decimal) || (f.FieldType.IsValueType && IsPlainStruct(f.FieldType))))
					plain = false;
			plainStructCache[type] = plain;
			return plain;
		}

		static bool TryCopy(object value, Dictionary<object, object> map, out object result)
		{
			result = value;
			// A null field stays null in the clone, whereas Unity's serializer gives a null field
			// of a custom serializable class a new instance.
			if (value == null)
				return true;
			Type type = value.GetType();
			if (type.IsPrimitive || type.IsEnum || value is string || value is decimal)
				return true;
			object done;
			if (map.TryGetValue(value, out done))
			{
				result = done;
				return true;
			}
			if (value is Object)
				return true;
			if (type.IsValueType)
			{
				if (!IsPlainStruct(type))
					CopyFields(value, value, map);
				return true;
			}
			if (type.IsArray)
			{
				Array from = (Array)value;
				if (from.Rank != 1)
					return false;
				Array to = Array.CreateInstance(type.GetElementType(), from.Length);
				map[value] = result = to;
				for (int i = 0; i < from.Length; i++)
				{
					object item;
					TryCopy(from.GetValue(i), map, out item);
					to.SetValue(item, i);
				}
				return true;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList to = (IList)Activator.CreateInstance(type);
				map[value] = result = to;
				foreach (object element in (IList)value)
				{
					object item;
					TryCopy(element, map, out item);
					to.Add(item);
				}
				return true;
			}
			if (value is Delegate || !type.IsDefined(typeof(SerializableAttribute), false) || (type.Namespace != null && type.Namespace.StartsWith("System")))
				return false;
			bool constructed = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
			object copy = constructed ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
			// Recording the copy makes an object reached from two fields one shared copy here,
			// whereas Unity's serializer gives each field its own copy.
			map[value] = result = copy;
			if (constructed)
				CopyFields(value, copy, map);
			else
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(Fields))
					{
						object item;
						TryCopy(f.GetValue(value), map, out item);
						f.SetValue(copy, item);
					}
			return true;
		}
	}
}
