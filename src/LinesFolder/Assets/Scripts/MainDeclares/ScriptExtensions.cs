// The game's shared helpers and extension methods (serialization, pooled instantiation, scene-wide calls, small conversions).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Object = UnityEngine.Object;

static class ScriptExtensions
{
    /// <summary>
    /// Chooses which steps wrap the serialized bytes; DESERIALIZE_SINGLE must be given the same
    /// value SERIALIZE_SINGLE was given, or the bytes will not decode.
    /// </summary>
    public enum Compress
    {
        none,
        Coder,
        Compress,
        CoderAndCompress
    }

    static readonly byte[] CoderKey = { 0x4C, 0x69, 0x6E, 0x65, 0x73, 0x44, 0x6F, 0x74, 0x73 };

    /// <summary>
    /// The order is binary-format, then gzip, then XOR with CoderKey, then Base64 text;
    /// DESERIALIZE_SINGLE undoes these steps in reverse.
    /// </summary>
    internal static string SERIALIZE_SINGLE(this object obj, Compress compress)
    {
        byte[] bytes;
        using (MemoryStream stream = new MemoryStream())
        {
            new BinaryFormatter().Serialize(stream, obj);
            bytes = stream.ToArray();
        }
        if (compress == Compress.Compress || compress == Compress.CoderAndCompress)
        {
            using (MemoryStream packed = new MemoryStream())
            {
                // The GZipStream has to be closed before packed.ToArray, because disposing it
                // writes the final compressed block and footer.
                using (GZipStream zip = new GZipStream(packed, CompressionMode.Compress))
                    zip.Write(bytes, 0, bytes.Length);
                bytes = packed.ToArray();
            }
        }
        if (compress == Compress.Coder || compress == Compress.CoderAndCompress)
            Code(bytes);
        return Convert.ToBase64String(bytes);
    }

    internal static object DESERIALIZE_SINGLE(this string data, Compress compress)
    {
        // Steps run in the opposite order from SERIALIZE_SINGLE: XOR first, then gunzip, then
        // binary-format.
        byte[] bytes = Convert.FromBase64String(data);
        if (compress == Compress.Coder || compress == Compress.CoderAndCompress)
            Code(bytes);
        if (compress == Compress.Compress || compress == Compress.CoderAndCompress)
        {
            using (GZipStream zip = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
            using (MemoryStream unpacked = new MemoryStream())
            {
                zip.CopyTo(unpacked);
                bytes = unpacked.ToArray();
            }
        }
        using (MemoryStream stream = new MemoryStream(bytes))
            return new BinaryFormatter().Deserialize(stream);
    }

    /// <summary>
    /// XOR with the key repeated cyclically, done in place; applying it twice restores the bytes,
    /// so the same method both encodes and decodes.
    /// </summary>
    static void Code(byte[] bytes)
    {
        for (int i = 0; i < bytes.Length; i++)
            bytes[i] ^= CoderKey[i % CoderKey.Length];
    }

    /// <summary>
    /// Calls SetActive only when the active state would change, unless force is set.
    /// </summary>
    internal static void SetActiveFix(this GameObject go, bool value = true, bool force = false)
    {
        if (force || go.activeSelf != value)
            go.SetActive(value);
    }

    /// <summary>
    /// Returns the first component of the object whose type is or implements T, or null when none
    /// does.
    /// </summary>
    internal static T GetInterface<T>(this GameObject go) where T : class
    {
        return go.GetComponents<Component>().OfType<T>().FirstOrDefault();
    }

    internal static T GetInterface<T>(this Component component) where T : class
    {
        return component.gameObject.GetInterface<T>();
    }

    /// <summary>
    /// For each component of PlayerLoop.AllObjects, walks from its runtime type up through its base
    /// types and calls the first parameterless method named methodName, public or not. An override
    /// declared lower therefore wins, and the method runs once per component. Null components are
    /// skipped.
    /// </summary>
    internal static void InvokeInAllObjects(string methodName)
    {
        foreach (GameObject go in PlayerLoop.AllObjects)
        {
            foreach (Component component in go.GetComponents<Component>())
            {
                if (component == null)
                    continue;
                for (Type type = component.GetType(); type != null; type = type.BaseType)
                {
                    MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (method == null)
                        continue;
                    ((Action)method.CreateDelegate(typeof(Action), component))();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Collects T components only from the objects in PlayerLoop.AllObjects.
    /// </summary>
    internal static T[] FindObjectsOfTypeAll<T>() where T : Component
    {
        return PlayerLoop.AllObjects.SelectMany(go => go.GetComponents<T>()).ToArray();
    }

    /// <summary>
    /// Parent falls back to adapter.TransformPoolParent. Each Entity in the clone's hierarchy,
    /// inactive ones included, is registered with the adapter, and the GameObject itself is
    /// registered only when there is none. A lifeTime of zero or more schedules destruction, while
    /// the default of -1 keeps the clone.
    /// </summary>
    internal static T GamePoolInstantiate<T>(this T prefab, IRegistrateAdapter adapter, Vector3 position = default(Vector3), Quaternion rotation = default(Quaternion), Transform parent = null, float lifeTime = -1f) where T : Object
    {
        T clone = Spawn(prefab, position, rotation, parent != null ? parent : adapter.TransformPoolParent);
        GameObject go = GameObjectOf(clone);
        Entity[] entities = go.GetComponentsInChildren<Entity>(true);
        if (entities.Length == 0)
            adapter.RegistrateObject(go);
        foreach (Entity entity in entities)
            adapter.RegistrateEntity(entity);
        if (lifeTime >= 0f)
            Object.Destroy(go, lifeTime);
        return clone;
    }

    /// <summary>
    /// Parent falls back to the transform of game.uimanager, and the clone's GameObject is
    /// registered with game.
    /// </summary>
    internal static T CanvasInstantiate<T>(this T prefab, GameAbstract game, Vector3 position = default(Vector3), Quaternion rotation = default(Quaternion), Transform parent = null) where T : Object
    {
        T clone = Spawn(prefab, position, rotation, parent != null ? parent : game.uimanager.transform);
        game.RegistrateObject(GameObjectOf(clone));
        return clone;
    }

    static T Spawn<T>(T prefab, Vector3 position, Quaternion rotation, Transform parent) where T : Object
    {
        // default(Quaternion) is all zeros, which is not a valid rotation, so an omitted rotation
        // is turned into identity.
        return Object.Instantiate(prefab, position, rotation.Equals(default(Quaternion)) ? Quaternion.identity : rotation, parent);
    }

    /// <summary>
    /// Accepts a GameObject or a Component; any other Object type fails the cast.
    /// </summary>
    static GameObject GameObjectOf(Object obj)
    {
        GameObject go = obj as GameObject;
        return go != null ? go : ((Component)obj).gameObject;
    }

    internal static bool IsNumeric(this char c)
    {
        return c >= '0' && c <= '9';
    }

    /// <summary>
    /// Maps a digit character to its value, so '7' gives 7; it expects c to pass IsNumeric.
    /// </summary>
    internal static int ToNumberic(this char c)
    {
        return c - '0';
    }

    /// <summary>
    /// Counts matching characters from the end until the first mismatch: "ab12" with IsNumeric
    /// gives 2, and "1a2" gives 1.
    /// </summary>
    internal static int LastCount(this string s, Func<char, bool> match)
    {
        int count = 0;
        while (count < s.Length && match(s[s.Length - 1 - count]))
            count++;
        return count;
    }

    internal static bool IsFastSecondSprite(this string name)
    {
        return name.Contains("B4_");
    }

    /// <summary>
    /// Strips "B4" only when it is the last two characters; TrimBSprite instead cuts at the last
    /// "B4" anywhere and drops what follows, so "tileB4_x" becomes "tile".
    /// </summary>
    internal static string FastTrimBSprite(this string name)
    {
        return name.EndsWith("B4") ? name.Substring(0, name.Length - 2) : name;
    }

    internal static string TrimBSprite(this string name)
    {
        int index = name.LastIndexOf("B4", StringComparison.Ordinal);
        return index == -1 ? name : name.Substring(0, index);
    }

    internal static int[] IndexOfAll<T>(this IEnumerable<T> source, T value)
    {
        List<int> found = new List<int>();
        int i = 0;
        foreach (T item in source)
        {
            if (EqualityComparer<T>.Default.Equals(item, value))
                found.Add(i);
            i++;
        }
        return found.ToArray();
    }

    internal static int IndexOf<T>(this T[] array, T value)
    {
        return ArrayUtility.IndexOf(array, value);
    }

    internal static int IndexOf<T>(this T[] array, Func<T, bool> match)
    {
        return ArrayUtility.IndexOf(array, match);
    }

    internal static T[] Take<T>(this T[] array, int from, int to)
    {
        return ArrayUtility.Take(array, from, to);
    }

    internal static void Swap<T>(ref T a, ref T b)
    {
        T temp = a;
        a = b;
        b = temp;
    }

    /// <summary>
    /// Aggregate runs with no seed, so an empty source throws InvalidOperationException.
    /// </summary>
    internal static T Reduce<T>(this IEnumerable<T> source, Func<T, T, T> func)
    {
        return source.Aggregate(func);
    }

    internal static T[] UnionThis<T>(this T[] array)
    {
        return array.Distinct().ToArray();
    }

    /// <summary>
    /// The column count comes from the first row; a longer later row throws on its extra index, and
    /// a shorter one leaves default values.
    /// </summary>
    internal static T[,] To2DArray<T>(this T[][] array)
    {
        T[,] result = new T[array.Length, array.Length == 0 ? 0 : array[0].Length];
        for (int i = 0; i < array.Length; i++)
            for (int j = 0; j < array[i].Length; j++)
                result[i, j] = array[i][j];
        return result;
    }

    internal static float Clamp(this float value, float min, float max)
    {
        return MathFix.Clamp(value, min, max);
    }

    internal static int Clamp(this int value, int min, int max)
    {
        return MathFix.Clamp(value, min, max);
    }

    internal static Vector2 WithY(this Vector2 v, float y)
    {
        return new Vector2(v.x, y);
    }

    internal static Vector2 SetX(this Vector2 v, float x)
    {
        return new Vector2(x, v.y);
    }

    /// <summary>
    /// A null axis keeps its current local value.
    /// </summary>
    internal static void SetLocalPosition(this Transform t, float? x, float? y, float? z)
    {
        Vector3 p = t.localPosition;
        t.localPosition = new Vector3(x ?? p.x, y ?? p.y, z ?? p.z);
    }

    internal static void OffsetXtoZero(this RectTransform t)
    {
        t.offsetMin = new Vector2(0f, t.offsetMin.y);
        t.offsetMax = new Vector2(0f, t.offsetMax.y);
    }

    internal static Vector3 SumConverter(this IEnumerable<Vector3> source)
    {
        Vector3 sum = Vector3.zero;
        foreach (Vector3 v in source)
            sum += v;
        return sum;
    }

    /// <summary>
    /// Divides component by component; a zero component in b gives infinity or NaN on that axis.
    /// </summary>
    internal static Vector3 Divider(this Vector3 a, Vector3 b)
    {
        return new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
    }

    internal static float[] SerializeVector3(this Vector3 v)
    {
        return new[] { v.x, v.y, v.z };
    }

    /// <summary>
    /// Expects at least three elements in the order SerializeVector3 writes them, x, y, z;
    /// DeSerializeQuaternion likewise reads x, y, z, w.
    /// </summary>
    internal static Vector3 DeSerializeVector3(this float[] a)
    {
        return new Vector3(a[0], a[1], a[2]);
    }

    internal static float[] SerializeQuaternion(this Quaternion q)
    {
        return new[] { q.x, q.y, q.z, q.w };
    }

    internal static Quaternion DeSerializeQuaternion(this float[] a)
    {
        return new Quaternion(a[0], a[1], a[2], a[3]);
    }

    /// <summary>
    /// Returns the index of the highest set bit: 8 gives 3 and 12 gives 3, while 0 and 1 both give
    /// 0. IntToFlag reverses this for single-bit flags, so 3 gives 8.
    /// </summary>
    internal static int FlagToInt(this Enum flag)
    {
        int value = Convert.ToInt32(flag);
        int index = 0;
        while (value > 1)
        {
            value >>= 1;
            index++;
        }
        return index;
    }

    internal static int IntToFlag(this int index)
    {
        return 1 << index;
    }

    /// <summary>
    /// The two points may come in any order; the rectangle spans their per-axis minimum and
    /// maximum.
    /// </summary>
    internal static Rect BuildRect(Vector3 a, Vector3 b)
    {
        return Rect.MinMaxRect(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Max(a.x, b.x), Math.Max(a.y, b.y));
    }

    /// <summary>
    /// Transforms the rect's low and high corners from local to world space and reorders them so
    /// low stays below hi under flips; only those two corners are used.
    /// </summary>
    internal static RectLowHi BuildLowHiRect(this RectTransform t, Rect rect)
    {
        Vector3 a = t.TransformPoint(new Vector3(rect.xMin, rect.yMin, 0f));
        Vector3 b = t.TransformPoint(new Vector3(rect.xMax, rect.yMax, 0f));
        return new RectLowHi(new Vector2(Math.Min(a.x, b.x), Math.Min(a.y, b.y)), new Vector2(Math.Max(a.x, b.x), Math.Max(a.y, b.y)));
    }

    /// <summary>
    /// A negative h, s or v keeps the colour's own value. Each value is then multiplied, the hue is
    /// wrapped with % 1, saturation and value are clamped to 0..1, and alpha is left untouched.
    /// With hue 0.8, h = -1 and hMul = 1.5, the hue becomes 1.2 % 1 = 0.2.
    /// </summary>
    internal static Color HSVChange(Color color, float h, float s, float v, float hMul, float sMul, float vMul)
    {
        float ch, cs, cv;
        Color.RGBToHSV(color, out ch, out cs, out cv);
        ch = (h >= 0f ? h : ch) * hMul % 1f;
        cs = Mathf.Clamp01((s >= 0f ? s : cs) * sMul);
        cv = Mathf.Clamp01((v >= 0f ? v : cv) * vMul);
        Color result = Color.HSVToRGB(ch, cs, cv);
        result.a = color.a;
        return result;
    }

    /// <summary>
    /// Nearest-neighbour resize over the raw bytes. Bytes per pixel are the raw length divided by
    /// the pixel count, and target pixel (x, y) copies source pixel (x*sw/w, y*sh/h), so a 4x4 to
    /// 2x2 resize takes pixel (1,1) from (2,2). The result keeps the source format and has no
    /// mipmaps.
    /// </summary>
    internal static Texture2D ResizeFix(this Texture2D source, int width, int height)
    {
        byte[] from = source.GetRawTextureData();
        int size = from.Length / (source.width * source.height);
        byte[] to = new byte[width * height * size];
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
                Array.Copy(from, ((y * source.height / height) * source.width + x * source.width / width) * size, to, (y * width + x) * size, size);
        Texture2D result = new Texture2D(width, height, source.format, false);
        result.LoadRawTextureData(to);
        result.Apply();
        return result;
    }

    /// <summary>
    /// Returns s unchanged when it occurs at most once in all. Otherwise it appends the smallest
    /// number from 2 that gives a name not in all, so with "Dot" twice and "Dot2" present the
    /// result is "Dot3".
    /// </summary>
    internal static string GetUniqueStringMoreThanOne(this string s, string[] all)
    {
        if (all.Count(a => a == s) <= 1)
            return s;
        int n = 2;
        while (all.Contains(s + n))
            n++;
        return s + n;
    }

    /// <summary>
    /// Lets one call pick ascending or descending order with a flag; ThenByWithDirection does the
    /// same for a secondary key.
    /// </summary>
    internal static IOrderedEnumerable<T> OrderByWithDirection<T, K>(this IEnumerable<T> source, Func<T, K> key, bool descending)
    {
        return descending ? source.OrderByDescending(key) : source.OrderBy(key);
    }

    internal static IOrderedEnumerable<T> ThenByWithDirection<T, K>(this IOrderedEnumerable<T> source, Func<T, K> key, bool descending)
    {
        return descending ? source.ThenByDescending(key) : source.ThenBy(key);
    }
}
