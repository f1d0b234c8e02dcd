// Unity engine stand-in: SystemInfo, Input, Screen, Camera, Physics2D and 2D colliders. The host
// sets the mouse (Input.SetMousePress), a press lasts one frame; the camera is a plain orthographic
// mapping; Physics2D.OverlapPoint returns an active collider whose bounds hold the point.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class SystemInfo
	{
		static string id;
		/// <summary>Stable on this machine: a hash of its machine id.</summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (id != null) return id;
				string seed = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
				return id = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(seed))).ToLowerInvariant();
			}
		}
		public static string deviceModel { get { return "Linux Editor"; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static int systemMemorySize { get { return 4096; } }
	}

	public static class Input
	{
		static bool pressQueued, pressNow, releaseNow, held;
		static readonly HashSet<KeyCode> keysQueued = new HashSet<KeyCode>(), keysNow = new HashSet<KeyCode>();
		public static Vector3 mousePosition { get; set; }
		public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.Portrait;
		public static bool multiTouchEnabled { get; set; }

		/// <summary>Queues a press of the left button at a screen point for the next frame (not a Unity member).</summary>
		public static void SetMousePress(Vector3 screenPosition) { mousePosition = screenPosition; pressQueued = true; }
		/// <summary>Queues a key press for the next frame (not a Unity member).</summary>
		public static void SetKeyPress(KeyCode key) { keysQueued.Add(key); }

		internal static void BeginFrame()
		{
			pressNow = pressQueued; pressQueued = false; held = pressNow;
			keysNow.Clear(); keysNow.UnionWith(keysQueued); keysQueued.Clear();
		}
		internal static void EndFrame() { releaseNow = held && !pressQueued; if (releaseNow) held = false; }

		public static bool GetMouseButtonDown(int button) { return button == 0 && pressNow; }
		public static bool GetMouseButton(int button) { return button == 0 && held; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && releaseNow; }
		public static bool GetKeyDown(KeyCode key) { return keysNow.Contains(key); }
		public static bool GetKey(KeyCode key) { return keysNow.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return false; }
		public static int touchCount { get { return 0; } }
	}

	public static class Screen
	{
		public static int width { get; set; } = 640;
		public static int height { get; set; } = 1136;
		public static float dpi { get { return 326f; } }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
		public static bool autorotateToPortrait { get; set; } = true;
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; }
		public static bool autorotateToLandscapeRight { get; set; }
		public static int sleepTimeout { get; set; }
		public static bool fullScreen { get; set; }
		public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
	}

	public sealed class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				Camera[] all = FindObjectsOfType<Camera>();
				return all.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? all.FirstOrDefault();
			}
		}
		public bool orthographic { get; set; } = true;
		public float orthographicSize { get; set; } = 5f;
		public Color backgroundColor { get; set; }
		public float depth { get; set; }

		float UnitsPerPixel { get { return 2f * orthographicSize / Screen.height; } }
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - Screen.width / 2f) * UnitsPerPixel, c.y + (p.y - Screen.height / 2f) * UnitsPerPixel, c.z + p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 w)
		{
			Vector3 c = transform.position;
			return new Vector3((w.x - c.x) / UnitsPerPixel + Screen.width / 2f, (w.y - c.y) / UnitsPerPixel + Screen.height / 2f, w.z - c.z);
		}
		public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / Screen.width, p.y / Screen.height, p.z); }
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
		public Vector2 offset { get; set; }
		internal virtual Vector2 Size { get { return Vector2.one; } }
		public Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				Vector3 center = transform.position + new Vector3(offset.x * s.x, offset.y * s.y, 0f);
				return new Bounds(center, new Vector3(Math.Abs(Size.x * s.x), Math.Abs(Size.y * s.y), 0f));
			}
		}
		public bool OverlapPoint(Vector2 point)
		{
			Bounds b = bounds;
			return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
		}
	}

	public sealed class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;
		internal override Vector2 Size { get { return size; } }
	}

	public sealed class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;
		internal override Vector2 Size { get { return new Vector2(radius * 2f, radius * 2f); } }
	}

	public static class Physics2D
	{
		public static Collider2D OverlapPoint(Vector2 point)
		{
			return Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && c.OverlapPoint(point)).LastOrDefault();
		}
		public static Collider2D[] OverlapPointAll(Vector2 point)
		{
			return Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && c.OverlapPoint(point)).ToArray();
		}
	}
}
