// Unity engine stand-in: GameObject — active state, components (AddComponent runs Awake and OnEnable
// at once on an active object), Find by name, SendMessage by reflection, the scene it
// belongs to.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal const string DontDestroyScene = "DontDestroyOnLoad";
		static readonly List<GameObject> live = new List<GameObject>();
		internal readonly List<Component> ComponentList = new List<Component>();
		bool activeSelfValue = true;
		internal bool IsAsset;
		internal string SceneName;
		Transform transformValue;

		public GameObject() : this("New Game Object") {}
		public GameObject(string name) : this(name, new Type[0]) {}
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			IsAsset = Engine.BuildingAsset;
			SceneName = Engine.CurrentSceneName;
			Type tt = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
			transformValue = (Transform)Activator.CreateInstance(tt);
			transformValue.Attach(this);
			ComponentList.Add(transformValue);
			lock (live) live.Add(this);
			foreach (Type t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
		}

		internal static List<GameObject> LiveObjects() { lock (live) return live.Where(g => !g.destroyed && !g.IsAsset).ToList(); }
		internal static void Forget(GameObject go) { lock (live) live.Remove(go); }

		public Transform transform { get { return transformValue; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any string is accepted as a tag in this stub, unlike Unity, which throws for a tag that
		/// is not defined in the project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is stored as the layer here, while Unity rejects values outside 0 to 31 with an
		/// error.
		/// </summary>
		public int layer { get; set; }
		public bool activeSelf { get { return activeSelfValue; } }
		public bool activeInHierarchy
		{
			get { return !destroyed && activeSelfValue && (transformValue.parent == null || transformValue.parent.gameObject.activeInHierarchy); }
		}
		public SceneManagement.Scene scene { get { return new SceneManagement.Scene(SceneName); } }

		internal void SetSceneRecursive(string sceneName)
		{
			SceneName = sceneName;
			foreach (Transform c in transformValue.Children()) c.gameObject.SetSceneRecursive(sceneName);
		}
		internal void ActivateQuietly(bool value) { activeSelfValue = value; }
		internal void ReplaceTransform(Transform t) { ComponentList[ComponentList.IndexOf(transformValue)] = t; transformValue = t; }

		public void SetActive(bool value)
		{
			if (value == activeSelfValue) return;
			bool before = activeInHierarchy;
			activeSelfValue = value;
			bool after = activeInHierarchy;
			if (before != after) Engine.HierarchyActiveChanged(this, after);
		}
		[Obsolete] public bool active { get { return activeSelf; } set { SetActive(value); } }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			Component c = AddComponentQuietly(type);
			Engine.ComponentAdded(c);
			return c;
		}
		internal Component AddComponentQuietly(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type))
			{
				Transform t = (Transform)Activator.CreateInstance(type);
				t.Attach(this);
				transformValue.MoveTo(t);
				ReplaceTransform(t);
				return t;
			}
			// Only the first type named by each RequireComponent is added in this stub, whereas
			// Unity also adds the second and third types the attribute can name.
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (r.m_Type0 != null && GetComponent(r.m_Type0) == null) AddComponentQuietly(r.m_Type0);
			Component comp = (Component)Activator.CreateInstance(type);
			comp.Attach(this);
			ComponentList.Add(comp);
			return comp;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) { return ComponentList.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }
		public Component GetComponent(string type) { return ComponentList.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type); }
		public T[] GetComponents<T>() { return ComponentList.Where(c => !c.destroyed && c is T).Cast<T>().ToArray(); }
		public Component[] GetComponents(Type type) { return ComponentList.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray(); }
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
		public Component GetComponentInChildren(Type type, bool includeInactive) { return GetComponentsInChildren(type, includeInactive).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(type, includeInactive, found);
			return found.ToArray();
		}
		void CollectInChildren(Type type, bool includeInactive, List<Component> found)
		{
			if (!includeInactive && !activeInHierarchy) return;
			found.AddRange(GetComponents(type));
			foreach (Transform c in transformValue.Children()) c.gameObject.CollectInChildren(type, includeInactive, found);
		}

		/// <summary>Finds an active object by name, or by a path such as "A/B" ("/A/B" from a root).</summary>
		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			string[] parts = name.TrimStart('/').Split('/');
			foreach (GameObject go in LiveObjects())
			{
				if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
				Transform t = go.transform;
				bool ok = true;
				for (int i = parts.Length - 2; i >= 0 && ok; i--) { t = t.parent; ok = t != null && t.name == parts[i]; }
				if (ok && (!name.StartsWith("/") || t.parent == null)) return go;
			}
			return null;
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		internal bool Deliver(string methodName, object value)
		{
			bool any = false;
			foreach (Component c in ComponentList.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed) continue;
				MethodInfo m = Engine.FindMethod(c.GetType(), methodName, value);
				if (m == null) continue;
				any = true;
				Engine.Call(mb, m, m.GetParameters().Length == 0 ? null : new[] { value });
			}
			return any;
		}
	}
}
