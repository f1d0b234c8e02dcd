// Unity engine stand-in: UnityEngine.SceneManagement. A scene's objects come from a builder that the
// host registers under the scene's name (engine scene files are not read); loading runs the builder,
// then Awake/OnEnable of its scripts, as Unity does after reading a scene.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		readonly string sceneName;
		internal Scene(string name) { sceneName = name; }
		public string name { get { return sceneName; } }
		public GameObject[] GetRootGameObjects()
		{
			string n = sceneName;
			return GameObject.LiveObjects().Where(g => g.SceneName == n && g.transform.parent == null).ToArray();
		}
	}

	public static class SceneManager
	{
		static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		internal static readonly List<string> Loaded = new List<string>();
		static string active = "Untitled";
		internal static string ActiveSceneName { get { return active; } }

		/// <summary>Registers the builder of a scene (not a Unity member: the host does it).</summary>
		public static void Register(string sceneName, Action builder) { builders[sceneName] = builder; }

		public static int sceneCount { get { return Loaded.Count; } }
		public static Scene GetSceneAt(int index) { return new Scene(Loaded[index]); }
		public static Scene GetActiveScene() { return new Scene(active); }

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { Load(sceneName, mode); }

		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
		/// <summary>The scene loads in the next frame (or when allowSceneActivation is set back to true).</summary>
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			if (!builders.ContainsKey(sceneName)) { Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings"); return null; }
			AsyncOperation op = new AsyncOperation();
			Engine.Delay(0f, () =>
			{
				if (op.allowSceneActivation) { Load(sceneName, mode); op.Complete(); }
				else op.onAllow = () => Engine.Delay(0f, () => { Load(sceneName, mode); op.Complete(); });
			});
			return op;
		}

		[Obsolete] public static bool UnloadScene(string sceneName) { return Unload(sceneName); }
		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			AsyncOperation op = new AsyncOperation();
			Unload(sceneName);
			op.Complete();
			return op;
		}

		static void Load(string sceneName, LoadSceneMode mode)
		{
			Action build;
			if (!builders.TryGetValue(sceneName, out build)) { Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings"); return; }
			if (mode == LoadSceneMode.Single) foreach (string s in Loaded.ToArray()) Unload(s);
			Loaded.Add(sceneName);
			if (mode == LoadSceneMode.Single || Loaded.Count == 1) active = sceneName;
			string was = Engine.BuildingScene;
			Engine.BuildingScene = sceneName;
			try { Engine.WithDeferredAwake(() => { build(); return 0; }); }
			finally { Engine.BuildingScene = was; }
		}

		static bool Unload(string sceneName)
		{
			if (!Loaded.Remove(sceneName)) return false;
			foreach (GameObject go in GameObject.LiveObjects())
				if (go.SceneName == sceneName && go.transform.parent == null) Engine.DestroyNow(go);
			if (active == sceneName) active = Loaded.Count > 0 ? Loaded[0] : "Untitled";
			return true;
		}
	}
}
