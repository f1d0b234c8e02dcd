// Unity engine stand-in for the asset types: Texture, Texture2D, TextureFormat, Cubemap, Sprite, Font, Material, Shader, AudioClip.
// A texture keeps its size, its pixels and the image file it was loaded from (no decoding);
// a blank asset is made with the parameterless constructor and named by its loader.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
	}

	public class Texture : Object
	{
		public virtual int width { get { return 0; } }
		public virtual int height { get { return 0; } }
	}

	public class Texture2D : Texture
	{
		int m_Width;
		int m_Height;
		bool mipChain = true;
		Color32[] pixels;
		byte[] imageBytes;	// the PNG or JPEG file last loaded, until pixels are set

		public Texture2D(int width, int height)
		{
			m_Width = width;
			m_Height = height;
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height)
		{
			mipChain = mipmap;
		}

		public override int width { get { return m_Width; } }
		public override int height { get { return m_Height; } }

		// With mipmaps, one level for each halving of the larger side down to 1.
		public int mipmapCount
		{
			get
			{
				int n = 1;
				if (mipChain)
					for (int s = Math.Max(m_Width, m_Height); s > 1; s /= 2) n++;
				return n;
			}
		}

		// Takes the size from the PNG or JPEG header and keeps the file; false for anything else.
		public bool LoadImage(byte[] data)
		{
			int w, h;
			if (!ReadImageSize(data, out w, out h))
				return false;
			m_Width = w;
			m_Height = h;
			pixels = null;
			imageBytes = data;
			return true;
		}

		public void Apply()
		{
		}

		public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
		{
		}

		public Color32[] GetPixels32()
		{
			Color32[] result = new Color32[m_Width * m_Height];
			if (pixels != null)
				Array.Copy(pixels, result, Math.Min(pixels.Length, result.Length));
			return result;
		}

		public void SetPixels32(Color32[] colors)
		{
			pixels = (Color32[])colors.Clone();
			imageBytes = null;
		}

		// The loaded PNG file as it was, else the pixels written as a PNG.
		public byte[] EncodeToPNG()
		{
			if (imageBytes != null && IsPng(imageBytes))
				return (byte[])imageBytes.Clone();
			return Png.Encode(m_Width, m_Height, GetPixels32());
		}

		static bool IsPng(byte[] d)
		{
			return d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G';
		}

		static bool ReadImageSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d == null)
				return false;
			if (IsPng(d))
			{
				w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
				return w > 0 && h > 0;
			}
			if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8)
				return false;
			// JPEG: walk the segments to a start-of-frame marker (C0-CF but C4, C8, CC).
			int i = 2;
			while (i + 9 < d.Length)
			{
				if (d[i] != 0xFF) return false;
				byte marker = d[i + 1];
				if (marker == 0xFF) { i++; continue; }
				int len = (d[i + 2] << 8) | d[i + 3];
				if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
				{
					h = (d[i + 5] << 8) | d[i + 6];
					w = (d[i + 7] << 8) | d[i + 8];
					return w > 0 && h > 0;
				}
				i += 2 + len;
			}
			return false;
		}

		// A plain RGBA PNG writer (rows bottom-up in Unity, top-down in PNG).
		static class Png
		{
			static uint[] crcTable;

			public static byte[] Encode(int w, int h, Color32[] px)
			{
				MemoryStream raw = new MemoryStream();
				using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
				{
					byte[] row = new byte[1 + w * 4];
					for (int y = h - 1; y >= 0; y--)
					{
						for (int x = 0; x < w; x++)
						{
							Color32 c = px[y * w + x];
							row[1 + x * 4] = c.r; row[2 + x * 4] = c.g; row[3 + x * 4] = c.b; row[4 + x * 4] = c.a;
						}
						z.Write(row, 0, row.Length);
					}
				}
				MemoryStream png = new MemoryStream();
				png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
				byte[] ihdr = new byte[13];
				PutInt(ihdr, 0, w); PutInt(ihdr, 4, h);
				ihdr[8] = 8; ihdr[9] = 6;	// 8 bits, RGBA
				Chunk(png, "IHDR", ihdr);
				Chunk(png, "IDAT", raw.ToArray());
				Chunk(png, "IEND", new byte[0]);
				return png.ToArray();
			}

			static void PutInt(byte[] b, int at, int v)
			{
				b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
			}

			static void Chunk(Stream s, string type, byte[] data)
			{
				byte[] head = new byte[8];
				PutInt(head, 0, data.Length);
				for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
				s.Write(head, 0, 8);
				s.Write(data, 0, data.Length);
				uint crc = Crc(Crc(0xFFFFFFFFu, head, 4, 4), data, 0, data.Length) ^ 0xFFFFFFFFu;
				byte[] tail = new byte[4];
				PutInt(tail, 0, (int)crc);
				s.Write(tail, 0, 4);
			}

			static uint Crc(uint crc, byte[] b, int start, int count)
			{
				if (crcTable == null)
				{
					uint[] t = new uint[256];
					for (uint n = 0; n < 256; n++)
					{
						uint c = n;
						for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
						t[n] = c;
					}
					crcTable = t;
				}
				for (int i = start; i < start + count; i++) crc = crcTable[(crc ^ b[i]) & 0xFF] ^ (crc >> 8);
				return crc;
			}
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }

		Sprite()
		{
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			Sprite s = new Sprite();
			s.texture = texture;
			s.rect = rect;
			return s;
		}
	}

	public class Font : Object
	{
		public Font()
		{
		}
	}

	public class Shader : Object
	{
		internal Shader()
		{
		}
	}

	public class Cubemap : Texture
	{
		internal Cubemap()
		{
		}
	}

	public class Material : Object
	{
		Dictionary<string, float> floats = new Dictionary<string, float>();

		public Shader shader { get; set; }
		public Color color { get; set; }
		public Texture mainTexture { get; set; }

		public Material(Shader shader)
		{
			this.shader = shader;
			color = Color.white;
		}

		public void SetFloat(string name, float value)
		{
			floats[name] = value;
		}

		public void CopyPropertiesFromMaterial(Material mat)
		{
			color = mat.color;
			mainTexture = mat.mainTexture;
			floats = new Dictionary<string, float>(mat.floats);
		}

		internal Material() : this(new Shader())
		{
		}
	}

	public class AudioClip : Object
	{
		public int samples { get; private set; }
		public int channels { get; private set; }
		public int frequency { get; private set; }
		public float length { get { return frequency == 0 ? 0f : (float)samples / frequency; } }

		// A blank clip has no samples, so a source playing it ends on the next frame.
		internal AudioClip()
		{
			channels = 1;
			frequency = 44100;
		}

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			AudioClip c = new AudioClip();
			c.name = name;
			c.samples = lengthSamples;
			c.channels = channels;
			c.frequency = frequency;
			return c;
		}
	}
}
