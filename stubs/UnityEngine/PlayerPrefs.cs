// Stand-in for UnityEngine.PlayerPrefs (Unity engine): key/value store kept in PlayerPrefs.txt under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;

		static string loadedFrom;

		static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
		}

		static Dictionary<string, object> Values
		{
			get
			{
				string path = FilePath;
				if (values != null && loadedFrom == path)
					return values;
				values = new Dictionary<string, object>();
				loadedFrom = path;
				if (File.Exists(path))
					foreach (string line in File.ReadAllLines(path))
					{
						string[] parts = line.Split('\t');
						if (parts.Length != 3)
							continue;
						string value = Uri.UnescapeDataString(parts[2]);
						values[Uri.UnescapeDataString(parts[1])] = parts[0] == "i" ? (object)int.Parse(value) : value;
					}
				return values;
			}
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			Values.Remove(key);
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			object value;
			return Values.TryGetValue(key, out value) && value is int i ? i : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Values[key] = value;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			object value;
			return Values.TryGetValue(key, out value) && value is string s ? s : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value ?? "";
		}

		/// <summary>
		/// Nothing reaches the file except through this call; Unity also saves on application quit.
		/// </summary>
		public static void Save()
		{
			var text = new StringBuilder();
			foreach (var pair in Values)
				text.Append(pair.Value is int ? "i" : "s").Append('\t').Append(Uri.EscapeDataString(pair.Key)).Append('\t').Append(Uri.EscapeDataString(pair.Value.ToString())).Append('\n');
			File.WriteAllText(FilePath, text.ToString());
		}

		internal static void Unload()
		{
			values = null;
		}
	}
}
