// Unity engine stand-in for AssetBundle, Caching and Hash128. A bundle here is a zip archive whose entries are
// its assets by path (text and other files load as TextAsset, .png/.jpg as Texture2D or Sprite, sounds as blank
// AudioClips). The cache keeps downloaded bundles as files under temporaryCachePath, by URL and version.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>();	// lower-case path -> data

		AssetBundle()
		{
		}

		// Null when the data is not a zip archive.
		public static AssetBundle LoadFromMemory(byte[] binary)
		{
			try
			{
				AssetBundle bundle = new AssetBundle();
				using (ZipArchive zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
				{
					foreach (ZipArchiveEntry e in zip.Entries)
					{
						if (e.FullName.EndsWith("/"))
							continue;
						MemoryStream ms = new MemoryStream();
						using (Stream s = e.Open())
							s.CopyTo(ms);
						bundle.entries[e.FullName.ToLowerInvariant()] = ms.ToArray();
					}
				}
				return bundle;
			}
			catch (InvalidDataException)
			{
				return null;
			}
		}

		public string[] GetAllAssetNames()
		{
			return entries.Keys.ToArray();
		}

		// Found by full path or by file name without extension, ignoring case; null when no asset of
		// that name can be had as the type.
		public Object LoadAsset(string name, Type type)
		{
			string key = name.ToLowerInvariant();
			string path = entries.ContainsKey(key) ? key : entries.Keys.FirstOrDefault(k => Path.GetFileNameWithoutExtension(k) == key);
			if (path == null)
				return null;
			Object asset = MakeAsset(path, entries[path], type);
			if (asset != null)
				asset.name = Path.GetFileNameWithoutExtension(path);
			return asset;
		}

		static Object MakeAsset(string path, byte[] data, Type type)
		{
			string ext = Path.GetExtension(path);
			bool image = ext == ".png" || ext == ".jpg" || ext == ".jpeg";
			bool sound = ext == ".wav" || ext == ".ogg" || ext == ".mp3";
			if (type == typeof(TextAsset) || (type == typeof(Object) && !image && !sound))
				return new TextAsset(data);
			if (image && (type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(Object) || type == typeof(Sprite)))
			{
				Texture2D tex = new Texture2D(2, 2);
				tex.LoadImage(data);
				if (type != typeof(Sprite))
					return tex;
				return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
			}
			if (sound && (type == typeof(AudioClip) || type == typeof(Object)))
				return new AudioClip();
			return null;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			entries.Clear();
		}
	}

	public static class Caching
	{
		static readonly object gate = new object();	// WWW stores from a worker thread
		static long maxSpace = 4L * 1024 * 1024 * 1024;

		public static bool ready { get { return true; } }

		// When the cached bundles take more, the least recently used are removed.
		public static long maximumAvailableDiskSpace
		{
			get { return maxSpace; }
			set { lock (gate) { maxSpace = value; Trim(null); } }
		}

		// True when this URL and version are cached; that also marks them as just used.
		public static bool MarkAsUsed(string url, Hash128 hash)
		{
			string file = CacheFile(url, hash);
			lock (gate)
			{
				if (!File.Exists(file))
					return false;
				File.SetLastWriteTimeUtc(file, DateTime.UtcNow);
				return true;
			}
		}

		/// <summary>The cached bundle data, or null (for WWW.LoadFromCacheOrDownload).</summary>
		internal static byte[] Load(string url, Hash128 hash)
		{
			lock (gate)
				return MarkAsUsed(url, hash) ? File.ReadAllBytes(CacheFile(url, hash)) : null;
		}

		/// <summary>Keeps downloaded bundle data (for WWW.LoadFromCacheOrDownload); other versions of the URL are dropped.</summary>
		internal static void Store(string url, Hash128 hash, byte[] data)
		{
			string file = CacheFile(url, hash);
			string dir = Path.GetDirectoryName(file);
			lock (gate)
			{
				if (Directory.Exists(dir))
					foreach (string old in Directory.GetFiles(dir))
						File.Delete(old);
				Directory.CreateDirectory(dir);
				File.WriteAllBytes(file, data);
				Trim(file);
			}
		}

		static string Root { get { return Path.Combine(Application.temporaryCachePath, "UnityCache"); } }

		// One folder a URL (without its query), one file a version.
		static string CacheFile(string url, Hash128 hash)
		{
			int q = url.IndexOf('?');
			string key = q >= 0 ? url.Substring(0, q) : url;
			string name = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(key))).ToLowerInvariant();
			return Path.Combine(Root, name, hash.ToString());
		}

		static void Trim(string keep)
		{
			if (!Directory.Exists(Root))
				return;
			List<FileInfo> files = new DirectoryInfo(Root).GetFiles("*", SearchOption.AllDirectories).OrderBy(f => f.LastWriteTimeUtc).ToList();
			long total = files.Sum(f => f.Length);
			foreach (FileInfo f in files)
			{
				if (total <= maxSpace)
					break;
				if (f.FullName == keep)
					continue;
				total -= f.Length;
				f.Delete();
			}
		}
	}

	public struct Hash128
	{
		uint u32_0;
		uint u32_1;
		uint u32_2;
		uint u32_3;

		public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3)
		{
			this.u32_0 = u32_0;
			this.u32_1 = u32_1;
			this.u32_2 = u32_2;
			this.u32_3 = u32_3;
		}

		// Up to 32 hex digits, two a byte, filled with zeros on the right; other input gives zeros.
		public static Hash128 Parse(string hashString)
		{
			byte[] b = new byte[16];
			string s = (hashString ?? "").PadRight(32, '0');
			for (int i = 0; i < 16; i++)
			{
				int hi = HexValue(s[i * 2]), lo = HexValue(s[i * 2 + 1]);
				if (hi < 0 || lo < 0)
					return new Hash128();
				b[i] = (byte)(hi * 16 + lo);
			}
			return new Hash128(BitConverter.ToUInt32(b, 0), BitConverter.ToUInt32(b, 4), BitConverter.ToUInt32(b, 8), BitConverter.ToUInt32(b, 12));
		}

		static int HexValue(char c)
		{
			if (c >= '0' && c <= '9') return c - '0';
			if (c >= 'a' && c <= 'f') return c - 'a' + 10;
			if (c >= 'A' && c <= 'F') return c - 'A' + 10;
			return -1;
		}

		public override string ToString()
		{
			byte[] b = new byte[16];
			BitConverter.GetBytes(u32_0).CopyTo(b, 0);
			BitConverter.GetBytes(u32_1).CopyTo(b, 4);
			BitConverter.GetBytes(u32_2).CopyTo(b, 8);
			BitConverter.GetBytes(u32_3).CopyTo(b, 12);
			return Convert.ToHexString(b).ToLowerInvariant();
		}

		public static bool operator ==(Hash128 a, Hash128 b)
		{
			return a.u32_0 == b.u32_0 && a.u32_1 == b.u32_1 && a.u32_2 == b.u32_2 && a.u32_3 == b.u32_3;
		}

		public static bool operator !=(Hash128 a, Hash128 b) { return !(a == b); }
		public override bool Equals(object obj) { return obj is Hash128 && this == (Hash128)obj; }
		public override int GetHashCode() { return (int)(u32_0 ^ u32_1 ^ u32_2 ^ u32_3); }
	}
}
