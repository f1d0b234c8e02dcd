// Unity engine stand-in: Application — the Unity Editor's play mode on this machine (isEditor true,
// platform LinuxEditor). The host sets the data folder; persistentDataPath and temporaryCachePath
// live under it.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		static string dataFolder;

		/// <summary>The folder that holds persistentDataPath and temporaryCachePath (not a Unity member: the host sets it).</summary>
		public static string DataFolder
		{
			get { return dataFolder ?? (dataFolder = Environment.GetEnvironmentVariable("UNITY_DATA_FOLDER") ?? Path.Combine(Path.GetTempPath(), "prirerex-data")); }
			set { dataFolder = value; }
		}

		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			LogCallback handler = logMessageReceived;
			if (handler != null) handler(condition, stackTrace, type);
		}

		public static bool isEditor { get { return true; } }
		public static bool isPlaying { get { return true; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxEditor; } }
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.Japanese;
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static string persistentDataPath { get { return Folder("persistent"); } }
		public static string temporaryCachePath { get { return Folder("cache"); } }
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/'); } }
		public static string version { get { return "1.0.0"; } }
		public static string unityVersion { get { return "5.4.0f3"; } }
		public static string identifier { get { return "com.prirerex.game"; } }

		static string Folder(string name)
		{
			string path = Path.Combine(DataFolder, name);
			Directory.CreateDirectory(path);
			return path;
		}

		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

		/// <summary>Writes a blank PNG (nothing here draws) to the file name under persistentDataPath.</summary>
		public static void CaptureScreenshot(string filename)
		{
			string path = Path.IsPathRooted(filename) ? filename : Path.Combine(persistentDataPath, filename);
			File.WriteAllBytes(path, new Texture2D(Screen.width, Screen.height).EncodeToPNG());
		}

		public static void Quit()
		{
			Engine.SendToAll("OnApplicationQuit");
			PlayerPrefs.Save();
			Engine.QuitRequested = true;
		}
	}
}
