// Unity engine stand-in: PlayerPrefs, kept in a file under Application.persistentDataPath so saves
// outlive a restart; each change is written at once.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static readonly object gate = new object();
		static Dictionary<string, string> values;
		static string loadedFrom;

		/// <summary>
		/// This stub keeps the values in a JSON file. Unity keeps PlayerPrefs in a platform store,
		/// such as the registry on Windows.
		/// </summary>
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, string> Values
		{
			get
			{
				string path = FilePath;
				if (values == null || loadedFrom != path)
				{
					values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
					loadedFrom = path;
				}
				return values;
			}
		}

		static void Set(string key, string value) { lock (gate) { Values[key] = value; Save(); } }
		static string Get(string key) { lock (gate) { string v; return Values.TryGetValue(key, out v) ? v : null; } }

		public static void SetString(string key, string value) { Set(key, "s" + value); }
		public static void SetFloat(string key, float value) { Set(key, "f" + value.ToString("R", CultureInfo.InvariantCulture)); }
		public static string GetString(string key) { return GetString(key, string.Empty); }
		public static string GetString(string key, string defaultValue) { string v = Get(key); return v != null && v[0] == 's' ? v.Substring(1) : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { string v = Get(key); return v != null && v[0] == 'f' ? float.Parse(v.Substring(1), CultureInfo.InvariantCulture) : defaultValue; }
		public static bool HasKey(string key) { return Get(key) != null; }
		public static void DeleteKey(string key) { lock (gate) { Values.Remove(key); Save(); } }
		public static void DeleteAll() { lock (gate) { Values.Clear(); Save(); } }
		public static void Save()
		{
			lock (gate)
			{
				if (values == null) return;
				File.WriteAllText(loadedFrom, JsonSerializer.Serialize(values));
			}
		}
	}
}
