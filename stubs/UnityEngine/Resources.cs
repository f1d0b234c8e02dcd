// Unity engine stand-in: Resources, TextAsset and ScriptableObject. Resources.Load reads text assets
// (any file of that name) and ScriptableObjects (their serialized fields from "<name>.json") from the
// Resources folders; art and sound that no file holds load as blank placeholders named after their
// path; a prefab loads only where the host registered one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static readonly Type[] blankTypes = { typeof(AudioClip), typeof(Sprite), typeof(Texture2D), typeof(Texture), typeof(Font), typeof(Material) };

		/// <summary>The Resources folders, searched in order (not a Unity member: the host may add its own).</summary>
		public static readonly List<string> Folders = new List<string> { Path.Combine(AppContext.BaseDirectory, "Resources") };

		/// <summary>Registers an object (a prefab) under a Resources path (not a Unity member: the host does it).</summary>
		public static void Register(string path, Object asset) { registered[path] = asset; }

		/// <summary>Says which kind of asset a folder holds, so that an untyped Load of art or sound there
		/// gives a blank placeholder (not a Unity member: the host knows its project's assets).</summary>
		public static void RegisterPlaceholders(string folder, Type type) { placeholders[folder.TrimEnd('/') + "/"] = type; }
		static readonly Dictionary<string, Type> placeholders = new Dictionary<string, Type>();

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type type)
		{
			Object found;
			if (registered.TryGetValue(path, out found) && type.IsInstanceOfType(found)) return found;
			string key = type.FullName + ":" + path;
			lock (cache)
			{
				if (cache.TryGetValue(key, out found) && found) return found;
				found = LoadFile(path, type);
				if (found != null) cache[key] = found;
				return found;
			}
		}

		public static AsyncOperation UnloadUnusedAssets() { AsyncOperation op = new AsyncOperation(); op.Complete(); return op; }

		static string FindFile(string path, string extension)
		{
			foreach (string folder in Folders)
			{
				string dir = Path.GetDirectoryName(Path.Combine(folder, path));
				if (!Directory.Exists(dir)) continue;
				string name = Path.GetFileName(path);
				foreach (string f in Directory.GetFiles(dir))
					if ((Path.GetFileNameWithoutExtension(f) == name || (extension == null && Path.GetFileName(f) == name)) && (extension == null || Path.GetExtension(f) == extension)) return f;
			}
			return null;
		}

		static Object LoadFile(string path, Type type)
		{
			string name = Path.GetFileName(path);
			if (typeof(ScriptableObject).IsAssignableFrom(type) && type != typeof(ScriptableObject))
			{
				string json = FindFile(path, ".json");
				if (json == null) return null;
				ScriptableObject so = ScriptableObject.CreateInstance(type);
				so.name = name;
				JsonFields.Fill(so, JsonDocument.Parse(File.ReadAllText(json)).RootElement);
				return so;
			}
			if (type == typeof(TextAsset) || type == typeof(Object))
			{
				string file = FindFile(path, null);
				if (file != null) return new TextAsset(File.ReadAllBytes(file)) { name = name };
				KeyValuePair<string, Type> folder = placeholders.FirstOrDefault(p => path.StartsWith(p.Key));
				return folder.Key == null || type != typeof(Object) ? null : LoadFile(path, folder.Value);
			}
			if (blankTypes.Contains(type))
			{
				Object blank = type == typeof(Texture) ? new Texture2D(2, 2) : type == typeof(Sprite) ? Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f)) : (Object)Activator.CreateInstance(type, true);
				if (type == typeof(Texture2D) || type == typeof(Texture)) { string img = FindFile(path, ".png") ?? FindFile(path, ".jpg"); if (img != null) ((Texture2D)blank).LoadImage(File.ReadAllBytes(img)); }
				blank.name = name;
				return blank;
			}
			return null;
		}
	}

	public class TextAsset : Object
	{
		readonly byte[] data;
		public TextAsset() : this(new byte[0]) {}
		public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text)) {}
		internal TextAsset(byte[] data) { this.data = data; }
		public string text { get { return Encoding.UTF8.GetString(data); } }
		public byte[] bytes { get { return data; } }
		public override string ToString() { return text; }
	}

	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			MethodInfo m = Engine.FindMethodPublic(type, "Awake");
			if (m != null) m.Invoke(so, null);
			MethodInfo e = Engine.FindMethodPublic(type, "OnEnable");
			if (e != null) e.Invoke(so, null);
			return so;
		}
	}

	/// <summary>Fills an object's serialized fields from JSON (field name → value; enums by name or number).</summary>
	static class JsonFields
	{
		internal static void Fill(object target, JsonElement json)
		{
			for (Type t = target.GetType(); t != null && t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					JsonElement v;
					if (json.TryGetProperty(f.Name, out v)) f.SetValue(target, Convert(v, f.FieldType));
				}
		}

		static object Convert(JsonElement v, Type type)
		{
			if (v.ValueKind == JsonValueKind.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (type == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
			if (type.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString()) : Enum.ToObject(type, v.GetInt64());
			if (type == typeof(bool)) return v.GetBoolean();
			if (type.IsPrimitive) return System.Convert.ChangeType(v.GetDouble(), type);
			if (type.IsArray)
			{
				JsonElement[] items = v.EnumerateArray().ToArray();
				Array arr = Array.CreateInstance(type.GetElementType(), items.Length);
				for (int i = 0; i < items.Length; i++) arr.SetValue(Convert(items[i], type.GetElementType()), i);
				return arr;
			}
			if (typeof(IList).IsAssignableFrom(type) && type.IsGenericType)
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach (JsonElement e in v.EnumerateArray()) list.Add(Convert(e, type.GetGenericArguments()[0]));
				return list;
			}
			if (typeof(Object).IsAssignableFrom(type)) return v.ValueKind == JsonValueKind.String ? Resources.Load(v.GetString(), type) : null;
			object obj = Activator.CreateInstance(type, true);
			Fill(obj, v);
			return obj;
		}
	}
}
