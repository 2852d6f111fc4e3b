// The start: does the Unity player's part. It builds the scene the scripts expect (one object per singleton script,
// blank placeholders in their serialized reference fields, the JSON data in their data fields), calls the messages
// through the stand-in's PlayerLoop, runs frames and takes typed commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static partial class Host
{
	const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
	/// <summary>
	/// MaxDepth keeps nested filling finite. Arrays of Unity objects get ArrayLength blanks only
	/// down to depth ArrayDepth, and are empty below that.
	/// </summary>
	const int MaxDepth = 12, ArrayDepth = 4, ArrayLength = 4;
	static readonly Assembly Game = typeof(MainManager).Assembly;
	static readonly Dictionary<Type, Component> singletons = new Dictionary<Type, Component>();
	static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
	static readonly Dictionary<Type, Component> sceneScripts = new Dictionary<Type, Component>();
	static readonly HashSet<(object, FieldInfo)> fromData = new HashSet<(object, FieldInfo)>();
	static GameObject canvas, prefabs, assetRoot;
	public static TextWriter Out = Console.Out;

	// Builds the scene and runs the first frames; dataPath is the folder for PlayerPrefs and saved files.
	public static void Boot(string dataPath)
	{
		// Every static is reset so Boot can run again in the same process. dataFiles is kept, so
		// each data file is read once per process.
		PlayerLoop.Reset();
		singletons.Clear();
		assets.Clear();
		fromData.Clear();
		built.Clear();
		sceneScripts.Clear();
		MainManager.wasInit = false;
		DebugManager.ERROR = false;
		Application.persistentDataPath = dataPath;
		canvas = new GameObject("Canvas", typeof(RectTransform));
		// The canvas stays inactive while scripts are added, given data and filled, so their
		// messages first run at SetActive(true) with every field set.
		canvas.SetActive(false);
		prefabs = new GameObject("Prefabs", typeof(RectTransform));
		prefabs.SetActive(false);
		assetRoot = new GameObject("Assets", typeof(RectTransform));
		assetRoot.SetActive(false);
		PlayerLoop.AssetRoots.Add(prefabs);
		PlayerLoop.AssetRoots.Add(assetRoot);
		// Sorting by name keeps the singletons' order the same on every run.
		foreach (var type in Game.GetTypes().Where(IsSingleton).OrderBy(t => t.Name))
		{
			var go = new GameObject(type.Name, typeof(RectTransform));
			go.transform.SetParent(canvas.transform, false);
			singletons[type] = go.AddComponent(type);
		}
		// All data loads before any Fill, so Fill skips the fields the data set and finds every
		// singleton for the placeholders.
		foreach (var c in singletons.Values)
			LoadData(c);
		foreach (var c in singletons.Values.ToList())
			Fill(c, 0);
		canvas.SetActive(true);
		Frames(60);
	}

	static bool IsSingleton(Type t)
	{
		if (t.IsAbstract || t.IsGenericType)
			return false;
		// A singleton is a concrete class whose base chain holds a generic StaticField type taking
		// that class itself as its first argument.
		for (var b = t.BaseType; b != null; b = b.BaseType)
			if (b.IsGenericType && b.GetGenericTypeDefinition().Name.StartsWith("StaticField") && b.GetGenericArguments()[0] == t)
				return true;
		return false;
	}

	static bool IsScene(Transform t)
	{
		while (t.parent != null)
			t = t.parent;
		// True only under the canvas; objects under the prefab and asset roots are not in the
		// scene.
		return t == canvas.transform;
	}

	public static T Get<T>() where T : Component
	{
		// A type that is not a singleton throws KeyNotFoundException.
		return (T)singletons[typeof(T)];
	}

	static IEnumerable<FieldInfo> Serialized(Type t)
	{
		// Unity's rules: own and base fields up to MonoBehaviour; no static, readonly or
		// NonSerialized fields; private ones only with SerializeField.
		for (; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			foreach (var f in t.GetFields(All | BindingFlags.DeclaredOnly))
				if (!f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeFieldAttribute))))
					yield return f;
	}

	// Unity never leaves a serialized field null: references get blank placeholders, the rest empty values.
	static void Fill(object owner, int depth, Transform parent = null)
	{
		var holder = owner as Component;
		parent = holder ? holder.transform : parent;
		foreach (var f in Serialized(owner.GetType()))
		{
			// A field the data set is never replaced, even when the data left it null or empty.
			if (fromData.Contains((owner, f)))
				continue;
			var value = f.GetValue(owner);
			var ft = f.FieldType;
			// Unity's == treats a destroyed Unity object as null; an empty array also counts as
			// unset.
			if (value is Object o ? o == null : value == null || value is Array { Length: 0 })
				f.SetValue(owner, value = Blank(ft, f.Name, parent, depth));
			else if (depth < MaxDepth && ft.IsValueType && !ft.IsPrimitive && !ft.IsEnum && ft.Namespace == null)
			{
				Fill(value, depth + 1, parent);
				f.SetValue(owner, value);
			}
			else if (depth < MaxDepth && value is IList list && !(value is Object))
				for (int i = 0; i < list.Count; i++)
					if (list[i] != null && !(list[i] is Object) && !list[i].GetType().IsPrimitive && list[i].GetType().IsSerializable && !(list[i] is string))
						Fill(list[i], depth + 1, parent);
		}
	}

	static object Blank(Type t, string name, Transform parent, int depth)
	{
		if (t == typeof(string))
			return "";
		if (t.IsArray)
		{
			// a scene's array of objects: a few blank ones, unless the data says otherwise
			var e = t.GetElementType();
			// At depth 4 or less, a Button[] field named "items" gets items0 to items3; an int[]
			// array stays empty.
			var a = Array.CreateInstance(e, typeof(Object).IsAssignableFrom(e) && depth <= ArrayDepth ? ArrayLength : 0);
			for (int i = 0; i < a.Length; i++)
				a.SetValue(Placeholder(e, name + i, parent, depth), i);
			return a;
		}
		if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			return Activator.CreateInstance(t);
		if (typeof(Object).IsAssignableFrom(t))
			return depth < MaxDepth ? Placeholder(t, name, parent, depth) : null;
		if (depth < MaxDepth && t.IsClass && !t.IsAbstract && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
		{
			var v = Activator.CreateInstance(t);
			Fill(v, depth + 1, parent);
			return v;
		}
		return null;
	}

	static Object Placeholder(Type t, string name, Transform parent, int depth)
	{
		// A field of any type a singleton satisfies gets that singleton. Component, MonoBehaviour
		// and Behaviour are excluded, since every script matches them.
		var single = singletons.FirstOrDefault(s => t.IsAssignableFrom(s.Key)).Value;
		if (single != null && t != typeof(Component) && t != typeof(MonoBehaviour) && t != typeof(Behaviour))
			return single;
		// A "prefab" (or "predab") name always gets a fresh object under the inactive prefab root
		// and is never reused.
		bool prefab = name.ToLower().Contains("prefab") || name.ToLower().Contains("predab");
		// a script that MainManager starts by hand (AwakeManual) stands once in the scene
		if (!prefab && t.GetMethod("AwakeManual", All) != null && sceneScripts.TryGetValue(t, out var known))
			return known;
		// A script reference is first matched on the owner's own object and its parents.
		if (typeof(MonoBehaviour).IsAssignableFrom(t) && !prefab)
			for (var p = parent; p != null; p = p.parent)
			{
				var up = p.GetComponent(t);
				if (up != null)
					return up;
			}
		if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
		{
			var go = new GameObject(name, typeof(RectTransform));
			// With no parent, the object goes under the asset root.
			go.transform.SetParent(prefab ? prefabs.transform : parent ?? assetRoot.transform, false);
			if (t == typeof(GameObject))
				return go;
			// A Transform field gets the new object's own transform. An abstract type gets the
			// first concrete type that fits, searched in the game assembly first, then Unity's.
			var c = t == typeof(Transform) || t == typeof(RectTransform) ? go.transform : go.GetComponent(t) ?? go.AddComponent(t.IsAbstract ? Game.GetTypes().Concat(typeof(Object).Assembly.GetTypes()).First(s => t.IsAssignableFrom(s) && !s.IsAbstract) : t);
			// Only scene copies are shared, so one made under the asset root is not reused.
			if (!prefab && t.GetMethod("AwakeManual", All) != null && IsScene(go.transform))
				sceneScripts[t] = c;
			// Data goes in before Fill, as in Boot, so the data's fields are not blanked.
			LoadData(c);
			Fill(c, depth + 1);
			return c;
		}
		return Asset(t, name);
	}

	// Sprites, clips, materials, textures and scriptable objects: blank, by name (the art is not here).
	static Object Asset(Type t, string name)
	{
		// Cached by type and name, so the same name always gives the same object.
		if (assets.TryGetValue(t.Name + "/" + name, out var a))
			return a;
		if (typeof(ScriptableObject).IsAssignableFrom(t))
		{
			// a data asset named in the data takes its fields from Data/<Type>.json
			a = ScriptableObject.CreateInstance(t);
			// The asset is cached before its fields are read, so a reference to its own name
			// inside its data gets this instance.
			assets[t.Name + "/" + name] = a;
			if (DataOf(t) is JsonElement values)
				SetFields(a, values);
		}
		else if (typeof(Component).IsAssignableFrom(t) || t == typeof(GameObject))
			a = Placeholder(t, name, assetRoot.transform, MaxDepth - 1);
		else if (t.GetConstructor(All, null, Type.EmptyTypes, null) != null)
			a = (Object)Activator.CreateInstance(t, true);
		else
			a = (Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
		a.name = name;
		return assets[t.Name + "/" + name] = a;
	}

	/// <summary>
	/// IncludeFields reads public fields, enums are read by name, and Unity objects are read
	/// through ByName.
	/// </summary>
	static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true, Converters = { new JsonStringEnumConverter(), new AssetConverter() },
		TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { SerializeFields } } };

	// The data may also set the fields a script keeps private with [SerializeField], as Unity's scene does.
	static void SerializeFields(JsonTypeInfo info)
	{
		if (info.Kind != JsonTypeInfoKind.Object)
			return;
		// GetFields never returns a base class's private fields, so only this type's own are
		// added.
		foreach (var f in info.Type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.IsDefined(typeof(SerializeFieldAttribute))))
		{
			var p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
			p.Get = f.GetValue;
			p.Set = f.SetValue;
			info.Properties.Add(p);
		}
	}

	class AssetConverter : JsonConverterFactory
	{
		public override bool CanConvert(Type t) { return typeof(Object).IsAssignableFrom(t); }
		public override JsonConverter CreateConverter(Type t, JsonSerializerOptions o) { return (JsonConverter)Activator.CreateInstance(typeof(ByName<>).MakeGenericType(t)); }
	}

	// A scene object in the data: {"name": "...", "with": ["Animator", ...], "children": [ ... ], "set": { ... }, "position":
	// [x, y, z] (local), "layer": n, "active": false, "prefab": true}, made under
	// the script it fills ("prefab": under the inactive prefab root, out of the scene). "set" gives field values: {"field": value} for every component of the object that has that field
	// (or a public property of a Unity type, e.g. "text"), or {"Component": {"field": value}} for one component. A string
	// "#Name" is the object built under that name in the same data, linked once the whole value is read.
	static Transform loading;
	static int reading;
	static readonly Dictionary<string, GameObject> built = new Dictionary<string, GameObject>();
	static readonly List<Action> linking = new List<Action>();
	static readonly List<MonoBehaviour> filling = new List<MonoBehaviour>();

	static GameObject Build(JsonElement e, Transform parent)
	{
		// reading counts nested Builds; links and fills run only when the outermost Build ends, so
		// "#Name" may name an object that appears later in the same data.
		reading++;
		var go = BuildOne(e, parent);
		if (--reading == 0)
		{
			// The loop repeats because a link may build more objects, which queue further links.
			while (linking.Count > 0)
			{
				var now = linking.ToArray();
				linking.Clear();
				foreach (var set in now)
					set();
			}
			// Fill runs after every link, so the fields the data set are already recorded and are
			// not blanked.
			var fill = filling.ToArray();
			filling.Clear();
			foreach (var c in fill)
				Fill(c, 1);
		}
		return go;
	}

	static GameObject BuildOne(JsonElement e, Transform parent)
	{
		var go = new GameObject(e.GetProperty("name").GetString(), typeof(RectTransform));
		// A "prefab" key with any value moves the object under the prefab root.
		go.transform.SetParent(e.TryGetProperty("prefab", out _) ? prefabs.transform : parent, false);
		// A later object with the same name takes over that name for "#Name".
		built[go.name] = go;
		if (e.TryGetProperty("position", out var at))
			go.transform.localPosition = new Vector3(at[0].GetSingle(), at[1].GetSingle(), at.GetArrayLength() > 2 ? at[2].GetSingle() : 0);
		if (e.TryGetProperty("layer", out var layer))
			go.layer = layer.GetInt32();
		if (e.TryGetProperty("active", out var active))
			go.SetActive(active.GetBoolean());
		if (e.TryGetProperty("with", out var with))
			foreach (var w in with.EnumerateArray())
				go.AddComponent(TypeNamed(w.GetString()));
		if (e.TryGetProperty("children", out var children))
			foreach (var child in children.EnumerateArray())
				BuildOne(child, go.transform);
		if (e.TryGetProperty("set", out var values))
			linking.Add(() =>
			{
				var before = loading;
				// Object values inside "set" are built under this object.
				loading = go.transform;
				foreach (var c in go.GetComponents<Component>())
					foreach (var p in values.EnumerateObject())
					{
						// A key is tried first as a component's name, then as a serialized field,
						// then as a writable UnityEngine property. A field key goes to every
						// component that has that field.
						if (p.Value.ValueKind == JsonValueKind.Object && p.Name == c.GetType().Name)
							SetFields(c, p.Value);
						else if (Serialized(c.GetType()).Any(f => f.Name == p.Name))
							SetField(c, p.Name, p.Value);
						else if (c.GetType().GetProperty(p.Name) is PropertyInfo pi && pi.CanWrite && pi.DeclaringType.Namespace?.StartsWith("UnityEngine") == true)
							pi.SetValue(c, p.Value.Deserialize(pi.PropertyType, Json));
					}
				loading = before;
			});
		filling.AddRange(go.GetComponents<MonoBehaviour>());
		return go;
	}

	static Type TypeNamed(string name)
	{
		// Full name first, then the short name in the game and Unity assemblies; First throws when
		// neither matches.
		return Game.GetType(name) ?? Game.GetTypes().Concat(typeof(Object).Assembly.GetTypes()).First(x => x.Name == name);
	}

	static Object Linked(GameObject go, Type t)
	{
		// The linked object gets the component added if it lacks it.
		return t == typeof(GameObject) ? go : go.GetComponent(t) ?? go.AddComponent(t);
	}

	class ByName<T> : JsonConverter<T> where T : Object
	{
		public override T Read(ref Utf8JsonReader r, Type t, JsonSerializerOptions o)
		{
			if (r.TokenType == JsonTokenType.String)
			{
				var name = r.GetString();
				// built throws for a name not built yet, which is why links wait for the outermost
				// Build.
				return (T)(name.StartsWith("#") ? Linked(built[name.Substring(1)], t) : Asset(t, name));
			}
			var e = JsonElement.ParseValue(ref r);
			// A ScriptableObject given as an object is a new, uncached instance each time.
			if (typeof(ScriptableObject).IsAssignableFrom(t))
			{
				var so = ScriptableObject.CreateInstance(t);
				SetFields(so, e);
				return (T)(Object)so;
			}
			if (t != typeof(GameObject) && !typeof(Component).IsAssignableFrom(t))
			{
				// an asset with values, e.g. an animator's controller with its clips
				var a = Asset(t, e.GetProperty("name").GetString());
				foreach (var p in e.EnumerateObject().Where(p => p.Name != "name"))
					t.GetField(p.Name).SetValue(a, p.Value.Deserialize(t.GetField(p.Name).FieldType, Json));
				return (T)a;
			}
			var at = loading;
			var go = Build(e, at);
			// loading is restored after the nested Build.
			loading = at;
			return (T)Linked(go, t);
		}
		public override void Write(Utf8JsonWriter w, T v, JsonSerializerOptions o) { w.WriteStringValue(v.name); }
	}

	// Data/<Script>.json holds values for that script's fields, by field name.
	static void LoadData(Component c)
	{
		if (!(DataOf(c.GetType()) is JsonElement values))
			return;
		var before = loading;
		loading = c.transform;
		foreach (var p in values.EnumerateObject())
		{
			// "children" and "with" are reserved keys, so fields with those names cannot be set
			// from a script's data file.
			if (p.Name == "children")
			{
				foreach (var child in p.Value.EnumerateArray())
					Build(child, c.transform);
				continue;
			}
			if (p.Name == "with")
			{
				foreach (var w in p.Value.EnumerateArray())
					Fill(c.gameObject.AddComponent(TypeNamed(w.GetString())), 1);
				continue;
			}
			SetField(c, p.Name, p.Value);
		}
		loading = before;
	}

	static readonly Dictionary<Type, JsonElement?> dataFiles = new Dictionary<Type, JsonElement?>();

	// Data/<Type>.json, read once a run; null where there is none.
	static JsonElement? DataOf(Type t)
	{
		if (!dataFiles.TryGetValue(t, out var values))
		{
			var file = Path.Combine(AppContext.BaseDirectory, "Data", t.Name + ".json");
			// A missing file is cached as null, so it is checked only once.
			dataFiles[t] = values = File.Exists(file) ? JsonDocument.Parse(File.ReadAllText(file)).RootElement : null;
		}
		return values;
	}

	static void SetFields(object target, JsonElement data)
	{
		foreach (var p in data.EnumerateObject())
			SetField(target, p.Name, p.Value);
	}

	static void SetField(object target, string name, JsonElement value)
	{
		// An unknown name, or a private field without SerializeField, throws here.
		var f = Serialized(target.GetType()).First(x => x.Name == name);
		f.SetValue(target, value.Deserialize(f.FieldType, Json));
		// Recorded so that Fill leaves the field as the data set it.
		fromData.Add((target, f));
	}

	public static void Frames(int n)
	{
		// Stops early once the game asks to quit.
		for (int i = 0; i < n && !Application.quitRequested; i++)
			PlayerLoop.RunFrame();
	}

	// A button of the scene: calls the public method on the script, as the button's onClick would.
	public static object Press(string target, params string[] args)
	{
		int dot = target.LastIndexOf('.');
		var script = Find(target.Substring(0, dot));
		// Takes the first method of any visibility with that name and argument count.
		var method = script.GetType().GetMethods(All).FirstOrDefault(m => m.Name == target.Substring(dot + 1) && m.GetParameters().Length == args.Length) ?? throw new NotFound(target);
		// Convert.ChangeType handles numbers, bools and strings, in the current culture.
		var values = method.GetParameters().Select((p, i) => Convert.ChangeType(args[i], p.ParameterType)).ToArray();
		object ret = null;
		try
		{
			ret = method.Invoke(script, values);
		}
		catch (TargetInvocationException e)
		{
			// An exception inside the method is logged rather than thrown; the frame still runs
			// and null is returned.
			Debug.LogException(e.InnerException);
		}
		Frames(1);
		return ret;
	}

	// The singleton script of that name, or else the first active one in the scene (a button or an animation's event on it).
	static Component Script(string name)
	{
		return singletons.FirstOrDefault(s => s.Key.Name == name).Value
			?? canvas.GetComponentsInChildren<MonoBehaviour>().FirstOrDefault(c => c.GetType().Name == name) ?? throw new NotFound(name);
	}

	public class NotFound : Exception
	{
		public NotFound(string what) : base("not found: " + what) { }
	}

	// What a path names: a script, then its fields, a number naming an element of an array or list, e.g. "Menu_TOUR_TABLE.STAGES.0.Rounds.1".
	public static object Find(string path)
	{
		var names = path.Split('.');
		object o = Script(names[0]);
		for (int k = 1; k < names.Length; k++)
		{
			FieldInfo f = null;
			for (var t = o.GetType(); t != null && f == null; t = t.BaseType)
				f = t.GetField(names[k], All);
			// A number indexes a list, and an index past the end gives null. Fields are looked up
			// through the base classes, private ones included.
			o = o is IList list && int.TryParse(names[k], out int i) ? (i < list.Count ? list[i] : null) : f?.GetValue(o);
			// A destroyed Unity object also counts as not found.
			if (o == null || o is Object u && u == null)
				throw new NotFound(string.Join(".", names.Take(k + 1)));
		}
		return o;
	}

	// Picks option n of a drop-down that a script holds, as a finger on the list would.
	public static void Choose(string target, int n)
	{
		var field = Find(target);
		// The field may hold the Dropdown itself, or a GameObject or component under which the
		// first dropdown, even an inactive one, is used.
		var drop = field as Dropdown ?? (field as GameObject ?? ((Component)field).gameObject).GetComponentInChildren<Dropdown>(true);
		drop.value = n;
		Frames(1);
	}

	public static void Escape()
	{
		// Only a key-up is given, with no key-down.
		Input.SetKeyUp(KeyCode.Escape);
		Frames(1);
	}

	// A finger on the screen: down at the first point, moved through the others, up at the last.
	public static void Drag(params Vector2[] points)
	{
		for (int i = 0; i < points.Length; i++)
		{
			// Needs at least one point. Points a, b, c give Began a, Moved b, Moved c, then Ended
			// c: four frames.
			Input.SetTouches(new Touch { fingerId = 0, position = points[i], phase = i == 0 ? TouchPhase.Began : TouchPhase.Moved });
			Frames(1);
		}
		Input.SetTouches(new Touch { fingerId = 0, position = points[points.Length - 1], phase = TouchPhase.Ended });
		Frames(1);
	}

	// A finger on a UI object: the event system's pointer down reaches it, the finger moves through the points, then up.
	public static void Touch(GameObject target, params Vector2[] points)
	{
		Input.SetTouches(new Touch { fingerId = 0, position = points[0], phase = TouchPhase.Began });
		Frames(1);
		// The pointer-down comes after the Began frame, and the pointer-up after the Ended frame.
		EventSystem.PointerDown(target, 0, points[0]);
		// Every point is sent as Moved, the first included, and the last is sent twice: a, b gives
		// a, b, b.
		foreach (var p in points.Concat(points.Skip(points.Length - 1)))
		{
			Input.SetTouches(new Touch { fingerId = 0, position = p, phase = TouchPhase.Moved });
			Frames(1);
		}
		Input.SetTouches(new Touch { fingerId = 0, position = points[points.Length - 1], phase = TouchPhase.Ended });
		Frames(1);
		EventSystem.PointerUp(target, 0, points[points.Length - 1]);
		Frames(1);
	}

	// The object a path names, e.g. "Menu_FREESTYLE.mapSelector.buttonOverride" (a ButtonOverride's button; an OprtimizeButtons' OnDownHandler).
	public static GameObject Target(string path)
	{
		var o = Find(path);
		// The order matters: ButtonOverride, then OprtimizeButtons, then a GameObject, else the
		// component's object. Anything else fails the cast.
		return o is ButtonOverride b ? b.button.gameObject : o is OprtimizeButtons ob ? ob.onDownHandler.gameObject : o as GameObject ?? ((Component)o).gameObject;
	}

	// A tap on what a field holds: a button's onClick and pointer handlers; where an OnDownHandler takes it, on the object
	// or above it (it acts on the finger), a finger down and up in its middle.
	public static void Tap(string path)
	{
		var target = Target(path);
		// GetComponentInParent looks at the object itself and then at its parents.
		var down = target.GetComponentInParent<OnDownHandler>();
		if (down != null)
			Touch(target, Middle(down.gameObject == target ? down.thisRect : (RectTransform)target.transform));
		else
		{
			EventSystem.Tap(target);
			Frames(1);
		}
	}

	// Where a UI object is on the screen: the middle of its rect.
	static Vector2 Middle(RectTransform r)
	{
		// Example: a rect with x -50 and width 100 has its local middle at x 0.
		return CameraManager.get.UICamera.WorldToScreenPoint(r.TransformPoint(new Vector3(r.rect.x + r.rect.width / 2, r.rect.y + r.rect.height / 2, 0)));
	}

	// What is on the screen: the current menu and every visible text.
	public static string Screen()
	{
		var sb = new StringBuilder();
		sb.AppendLine("menu: " + MenuManager.get.currentMenuState?.GetType().Name + (MenuManager.get.isOpen ? "" : " (closed)"));
		// Only texts on active objects are listed, with line breaks shown as " / ".
		foreach (var t in canvas.GetComponentsInChildren<Text>())
			if (!string.IsNullOrEmpty(t.text))
				sb.AppendLine("  " + t.transform.parent?.name + "." + t.name + ": " + t.text.Replace("\n", " / "));
		foreach (var t in canvas.GetComponentsInChildren<InputField>())
			sb.AppendLine("  " + t.transform.parent?.name + "." + t.name + ": [" + t.text + "]");
		foreach (var s in singletons.Values)
			if (s.GetType().Name.StartsWith("Menu_") && !(s is ISubMenu) && s.gameObject.activeInHierarchy)
				sb.AppendLine("  open: " + s.GetType().Name);
		// a window by its script's name: the animator's own object, or its parent where the animator is a panel of the script
		foreach (var w in canvas.GetComponentsInChildren<WindowsBackwardAnimator>())
			if (w.NowOpen)
				sb.AppendLine("  window: " + (w.GetComponents<MonoBehaviour>().Length > 1 ? w.name : w.transform.parent?.name));
		// Only direct children of WindowsManager, by their own active flag.
		for (int i = 0; i < WindowsManager.get.transform.childCount; i++)
			if (WindowsManager.get.transform.GetChild(i).gameObject.activeSelf)
				sb.AppendLine("  window: " + WindowsManager.get.transform.GetChild(i).name);
		if (MenuManager.get.currentMenuState is Component menu)
		{
			foreach (var d in menu.GetComponentsInChildren<Dropdown>())
				if (d.options.Count > 0)
					sb.AppendLine("  " + d.transform.parent?.name + ": [" + d.options[d.value].text + "] of " + d.options.Count);
			foreach (var b in menu.GetComponentsInChildren<Button>())
				if (!b.interactable)
					sb.AppendLine("  " + b.transform.parent?.name + ": disabled");
		}
		return sb.ToString();
	}

	// Screen points "x,y", or the path of a UI object for the middle of it, e.g. Menu_MAPSELECT.items.1 (a map list slot).
	static Vector2[] Points(IEnumerable<string> words)
	{
		// A word with exactly one comma is a point, parsed in the current culture; any other word
		// is a path.
		return words.Select(p => p.Split(',')).Select(p => p.Length == 2 ? new Vector2(float.Parse(p[0]), float.Parse(p[1]))
			: Middle((RectTransform)Target(p[0]).transform)).ToArray();
	}

	// Typing into an input field, as the keyboard does: the text, then the end of the edit, which the scene gives to MenuManager.RefreshWindows.
	public static void TypeText(string path, string text)
	{
		Target(path).GetComponentInChildren<InputField>(true).text = text;
		MenuManager.get.RefreshWindows(text);
		Frames(1);
	}

	// One typed command; returns false on quit. A script or field that is not there is said, and the commands go on.
	public static bool Command(string line)
	{
		try
		{
			return Run(line);
		}
		catch (NotFound e)
		{
			Out.WriteLine(e.Message);
			return true;
		}
	}

	static bool Run(string line)
	{
		var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		// Blank lines and lines starting with "#" are skipped.
		if (w.Length == 0 || w[0].StartsWith("#"))
			return true;
		switch (w[0])
		{
			case "press": Press(w[1], w.Skip(2).ToArray()); break;
			case "frames": Frames(int.Parse(w[1])); break;
			case "choose": Choose(w[1], int.Parse(w[2])); break;
			case "escape": Escape(); break;
			case "tap": Tap(w[1]); break;
			case "touch": Touch(Target(w[1]), Points(w.Skip(2))); break;
			// The text is everything after the path and one space, inner spaces kept: "type A.b
			// hello world" types "hello world", and nothing after the path types "".
			case "type": TypeText(w[1], line.Substring(Math.Min(line.Length, line.IndexOf(w[1]) + w[1].Length + 1))); break;
			case "drag": Drag(Points(w.Skip(1))); break;
			case "screen": Out.Write(Screen()); break;
			case "board": Out.Write(Board(w.Length > 1 ? int.Parse(w[1]) : 0)); break;
			case "quit": return false;
			default: Out.WriteLine("commands: press Script.Method [args], choose Script.field N, tap Script.field, touch Script.field x,y ..., type Script.field text, frames N, escape, drag x,y x,y ..., screen, board [player], quit"); break;
		}
		// Returns false once the game asks to quit, which ends the command loop.
		return !Application.quitRequested;
	}
}
