// Unity engine stand-in: SystemInfo, Input, Screen, Camera, Physics2D and 2D colliders. The host
// sets the mouse (Input.SetMousePress), a press lasts one frame; the camera is a plain orthographic
// mapping; Physics2D.OverlapPoint returns an active collider whose bounds hold the point.
using System;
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
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
	}

	public static class Input
	{
		static bool pressQueued, pressNow;
		public static Vector3 mousePosition { get; set; }
		public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.Portrait;

		/// <summary>Queues a press of the left button at a screen point for the next frame (not a Unity member).</summary>
		public static void SetMousePress(Vector3 screenPosition) { mousePosition = screenPosition; pressQueued = true; }

		internal static void BeginFrame() { pressNow = pressQueued; pressQueued = false; }

		/// <summary>
		/// Only button 0 can report a press, and only one queued through SetMousePress. Unity
		/// reports every mouse button from the real device.
		/// </summary>
		public static bool GetMouseButtonDown(int button) { return button == 0 && pressNow; }
		/// <summary>
		/// Always false here, so no key ever reads as pressed, unlike Unity, which reports the real
		/// keyboard.
		/// </summary>
		public static bool GetKeyDown(KeyCode key) { return false; }
	}

	public static class Screen
	{
		public static int width { get; set; } = 640;
		public static int height { get; set; } = 1136;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
		public static bool autorotateToPortrait { get; set; } = true;
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; }
		public static bool autorotateToLandscapeRight { get; set; }
	}

	public sealed class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				Camera[] all = FindObjectsOfType<Camera>();
				// When no camera is tagged MainCamera, this falls back to any camera. Unity's
				// Camera.main gives null then.
				return all.FirstOrDefault(c => c.tag == "MainCamera") ?? all.FirstOrDefault();
			}
		}
		public float orthographicSize { get; set; } = 5f;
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
	}

	public class Collider2D : Behaviour
	{
		public Vector2 offset { get; set; }
		internal virtual Vector2 Size { get { return Vector2.one; } }
		public bool OverlapPoint(Vector2 point)
		{
			Vector3 s = transform.lossyScale;
			Vector3 center = transform.position + new Vector3(offset.x * s.x, offset.y * s.y, 0f);
			// The box is axis-aligned and ignores the transform's rotation, while Unity's
			// BoxCollider2D turns with its object. A plain Collider2D counts as a unit box here.
			Vector3 extents = new Vector3(Math.Abs(Size.x * s.x), Math.Abs(Size.y * s.y), 0f) * 0.5f;
			Vector3 min = center - extents, max = center + extents;
			return point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y;
		}
	}

	public sealed class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;
		internal override Vector2 Size { get { return size; } }
	}

	public static class Physics2D
	{
		public static Collider2D OverlapPoint(Vector2 point)
		{
			return Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && c.OverlapPoint(point)).LastOrDefault();
		}
	}
}
