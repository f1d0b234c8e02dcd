using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Prirerex
{
	/// <summary>
	/// String, path and GameObject helpers of the framework.
	/// </summary>
	public static class Util
	{
		/// <summary>
		/// Removes a leading UTF-8 byte order mark (read as U+FEFF).
		/// </summary>
		public static string RemoveUTF8BOM(string str)
		{
			if (!string.IsNullOrEmpty(str) && str[0] == '\uFEFF') {
				return str.Substring(1);
			}
			return str;
		}

		public static string AddSlashTail(string str)
		{
			return str.EndsWith('/') ? str : str + "/";
		}

		public static string RemoveSlashTail(string str)
		{
			return str.TrimEnd('/');
		}

		public static string AddSlashHead(string str)
		{
			return str.StartsWith('/') ? str : "/" + str;
		}

		public static int Clamp(int value, int min, int max)
		{
			if (value < min) {
				return min;
			}
			if (value > max) {
				return max;
			}
			return value;
		}

		/// <summary>
		/// The text of a TextAsset under Resources, without a BOM; null if there is none.
		/// </summary>
		public static string ResourceLoadString(string path)
		{
			TextAsset text = Resources.Load(path, typeof(TextAsset)) as TextAsset;
			if (text == null) {
				Log.Warning("path:{0} はロードできません。", path);
				return null;
			}
			return RemoveUTF8BOM(text.text);
		}

		/// <summary>
		/// Replaces every ${Key} with map[Key]. A key the map does not hold is left as written, or
		/// removed when removeUnknown is true.
		/// </summary>
		public static string ReplaceMapString(string str, Dictionary<string, string> map, bool removeUnknown)
		{
			if (string.IsNullOrEmpty(str)) {
				return str;
			}
			StringBuilder sb = new StringBuilder();
			int pos = 0;
			while (pos < str.Length) {
				int start = str.IndexOf("${", pos, System.StringComparison.Ordinal);
				int end = start < 0 ? -1 : str.IndexOf('}', start + 2);
				if (end < 0) {
					sb.Append(str, pos, str.Length - pos);
					break;
				}
				sb.Append(str, pos, start - pos);
				string key = str.Substring(start + 2, end - start - 2);
				string val;
				if (map.TryGetValue(key, out val)) {
					sb.Append(val);
				} else if (!removeUnknown) {
					sb.Append(str, start, end - start + 1);
				}
				pos = end + 1;
			}
			return sb.ToString();
		}

		/// <summary>
		/// "/Root/Child/Object" from the top of the hierarchy down to obj.
		/// </summary>
		public static string GetHierarchyPath(GameObject obj)
		{
			if (obj == null) {
				return "[null]";
			}
			string path = string.Empty;
			for (Transform t = obj.transform; t != null; t = t.parent) {
				path = "/" + t.name + path;
			}
			return path;
		}

		public static T AddComponentIfNotExist<T>(GameObject obj) where T : Component
		{
			T component = obj.GetComponent<T>();
			if (component == null) {
				component = obj.AddComponent<T>();
			}
			return component;
		}
	}
}
