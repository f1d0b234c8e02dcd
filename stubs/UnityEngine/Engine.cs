// Unity engine stand-in: the frame loop (Engine, not a Unity type: the host calls Engine.Step or
// Engine.Run), the lifecycle messages, coroutines and their yield instructions, Invoke, Time.
// Each frame: Start for new scripts, FixedUpdate, Update, coroutines, Invoke, LateUpdate, OnGUI,
// end-of-frame coroutines, then the objects destroyed during the frame go.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static bool BuildingAsset;
		internal static string BuildingScene;
		internal static string CurrentSceneName { get { return BuildingScene ?? SceneManagement.SceneManager.ActiveSceneName; } }
		static int deferDepth;
		static readonly List<Component> pendingAwake = new List<Component>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<float, Action>> delays = new List<KeyValuePair<float, Action>>();
		static readonly List<Object> destroyQueue = new List<Object>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static double lastStep = -1;

		/// <summary>Frames a second the host's Run loop aims at.</summary>
		public const float FrameRate = 60f;
		/// <summary>Set by Application.Quit; the host's loop ends.</summary>
		public static bool QuitRequested { get; internal set; }

		/// <summary>Builds objects as assets (prefabs): they are not in any scene and get no messages.</summary>
		public static GameObject BuildPrefab(Func<GameObject> build)
		{
			bool was = BuildingAsset;
			BuildingAsset = true;
			try { return WithDeferredAwake(build); }
			finally { BuildingAsset = was; }
		}

		internal static T WithDeferredAwake<T>(Func<T> build)
		{
			deferDepth++;
			T result;
			try { result = build(); }
			finally { deferDepth--; }
			if (deferDepth == 0)
			{
				List<Component> list = pendingAwake.ToList();
				pendingAwake.Clear();
				foreach (Component c in list) ComponentAdded(c);
			}
			return result;
		}

		internal static void ComponentAdded(Component c)
		{
			if (deferDepth > 0) { pendingAwake.Add(c); return; }
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || mb.destroyed || mb.gameObject.IsAsset || !mb.gameObject.activeInHierarchy) return;
			Activate(mb);
		}

		static void Activate(MonoBehaviour mb)
		{
			if (!mb.awoken) { mb.awoken = true; Message(mb, "Awake"); }
			if (mb.enabled && !mb.onEnableCalled && !mb.destroyed && mb.gameObject.activeInHierarchy) { mb.onEnableCalled = true; Message(mb, "OnEnable"); }
		}

		static void Deactivate(MonoBehaviour mb)
		{
			if (!mb.onEnableCalled) return;
			mb.onEnableCalled = false;
			Message(mb, "OnDisable");
		}

		internal static void HierarchyActiveChanged(GameObject go, bool active)
		{
			if (go.IsAsset || deferDepth > 0) return;
			foreach (Component c in go.ComponentList.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null) continue;
				if (active) Activate(mb);
				else { Deactivate(mb); StopCoroutines(mb, co => true); }
			}
			foreach (Transform child in go.transform.Children())
				if (child.gameObject.activeSelf) HierarchyActiveChanged(child.gameObject, active);
		}

		internal static void EnabledChanged(Behaviour b, bool enabled)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || deferDepth > 0 || mb.gameObject.IsAsset || !mb.gameObject.activeInHierarchy) return;
			if (enabled) Activate(mb); else Deactivate(mb);
		}

		internal static void Delay(float seconds, Action action) { delays.Add(new KeyValuePair<float, Action>(Time.time + seconds, action)); }
		internal static void QueueDestroy(Object obj) { if (!destroyQueue.Contains(obj)) destroyQueue.Add(obj); }

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			GameObject go = obj as GameObject;
			Component comp = obj as Component;
			if (go != null)
			{
				foreach (Transform child in go.transform.Children()) DestroyNow(child.gameObject);
				foreach (Component c in go.ComponentList.ToArray()) if (!(c is Transform)) DestroyComponent(c);
				if (go.transform.parent != null) go.transform.SetParent(null, false);
				go.transform.destroyed = true;
				go.destroyed = true;
				GameObject.Forget(go);
			}
			else if (comp is Transform) DestroyNow(comp.gameObject);
			else if (comp != null) { DestroyComponent(comp); comp.gameObject.ComponentList.Remove(comp); }
			else obj.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				Deactivate(mb);
				StopCoroutines(mb, co => true);
				CancelInvoke(mb, null);
				if (mb.awoken) Message(mb, "OnDestroy");
			}
			c.destroyed = true;
		}

		// ---- reflection ----
		internal static MethodInfo FindMethod(Type type, string name, object value)
		{
			string key = type.FullName + ":" + name + ":" + (value == null ? "" : value.GetType().FullName);
			lock (methods)
			{
				MethodInfo found;
				if (methods.TryGetValue(key, out found)) return found;
				for (Type t = type; t != null && found == null; t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name != name || m.IsGenericMethodDefinition) continue;
						ParameterInfo[] ps = m.GetParameters();
						if (ps.Length == 0 && found == null) found = m;
						if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) { found = m; break; }
					}
				}
				methods[key] = found;
				return found;
			}
		}

		internal static MethodInfo FindMethodPublic(Type type, string name)
		{
			MethodInfo m = FindMethod(type, name, null);
			return m != null && m.GetParameters().Length == 0 ? m : null;
		}

		internal static object Call(MonoBehaviour mb, MethodInfo m, object[] args)
		{
			try
			{
				object result = m.Invoke(mb, args);
				IEnumerator routine = result as IEnumerator;
				// Any method called through here that returns IEnumerator is started as a
				// coroutine, Awake and Update included. Unity runs Start as a coroutine this way,
				// but not Awake or Update.
				if (routine != null && m.ReturnType == typeof(IEnumerator)) StartCoroutine(mb, routine, m.Name);
				return result;
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			catch (Exception e) { Debug.LogException(e); }
			return null;
		}

		static void Message(MonoBehaviour mb, string name, object arg = null)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, arg);
			if (m == null || (arg == null && m.GetParameters().Length != 0)) return;
			Call(mb, m, m.GetParameters().Length == 0 ? null : new[] { arg });
		}

		/// <summary>Sends a message (OnApplicationQuit) to every active script.</summary>
		internal static void SendToAll(string name)
		{
			foreach (MonoBehaviour mb in ActiveScripts()) Message(mb, name);
		}

		static List<MonoBehaviour> ActiveScripts()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in GameObject.LiveObjects())
				if (go.activeInHierarchy)
					foreach (Component c in go.ComponentList)
					{
						MonoBehaviour mb = c as MonoBehaviour;
						if (mb != null && mb.enabled && !mb.destroyed && mb.awoken) list.Add(mb);
					}
			return list;
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine(owner, routine, methodName);
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
		{
			foreach (Coroutine co in coroutines.ToArray())
				if (co.Owner == owner && match(co)) { co.Done = true; coroutines.Remove(co); }
		}

		static void Advance(Coroutine co)
		{
			while (!co.Done)
			{
				IEnumerator top = co.Stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Finish(co); return; }
				if (co.Done) return;
				if (!more)
				{
					co.Stack.Pop();
					if (co.Stack.Count == 0) { Finish(co); return; }
					continue;
				}
				object y = top.Current;
				IEnumerator nested = y as IEnumerator;
				if (nested != null && !(y is CustomYieldInstruction)) { co.Stack.Push(nested); continue; }
				co.Waiting = y;
				WaitForSeconds ws = y as WaitForSeconds;
				if (ws != null) co.ResumeAt = Time.time + ws.Seconds;
				co.YieldFrame = Time.frameCount;
				return;
			}
		}

		static void Finish(Coroutine co) { co.Done = true; coroutines.Remove(co); }

		static bool Ready(Coroutine co, bool endOfFrame)
		{
			object w = co.Waiting;
			if (w is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame) return false;
			if (w is WaitForSeconds) return Time.time >= co.ResumeAt;
			Coroutine other = w as Coroutine;
			if (other != null) return other.Done;
			AsyncOperation op = w as AsyncOperation;
			if (op != null) return op.isDone;
			CustomYieldInstruction custom = w as CustomYieldInstruction;
			if (custom != null) return !custom.keepWaiting;
			return co.YieldFrame < Time.frameCount;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToArray())
				if (!co.Done && !co.Owner.destroyed && Ready(co, endOfFrame)) Advance(co);
		}

		// ---- Invoke ----
		class InvokeEntry { public MonoBehaviour Owner; public string Name; public float Due; }

		internal static void AddInvoke(MonoBehaviour mb, string name, float time)
		{
			invokes.Add(new InvokeEntry { Owner = mb, Name = name, Due = Time.time + time });
		}
		internal static void CancelInvoke(MonoBehaviour mb, string name) { invokes.RemoveAll(i => i.Owner == mb && (name == null || i.Name == name)); }

		static void RunInvokes()
		{
			foreach (InvokeEntry e in invokes.ToArray())
			{
				if (!invokes.Contains(e) || Time.time < e.Due) continue;
				invokes.Remove(e);
				if (e.Owner.destroyed) continue;
				MethodInfo m = FindMethod(e.Owner.GetType(), e.Name, null);
				if (m == null) Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Name + " couldn't be called.");
				else Call(e.Owner, m, null);
			}
		}

		// ---- the frame ----
		/// <summary>Runs one frame; the time step is the real time since the last frame (at most 0.1 s).</summary>
		public static void Step()
		{
			double now = clock.Elapsed.TotalSeconds;
			// The frame time is capped at 0.1 s here, while Unity caps it by
			// Time.maximumDeltaTime, which defaults to a third of a second.
			float dt = lastStep < 0 ? 1f / FrameRate : (float)Math.Min(0.1, now - lastStep);
			lastStep = now;
			StepFrame(dt);
		}

		/// <summary>Runs one frame of the given length in seconds.</summary>
		public static void Step(float deltaSeconds) { lastStep = clock.Elapsed.TotalSeconds; StepFrame(deltaSeconds); }

		/// <summary>Runs frames at about FrameRate in real time for the given seconds, or until the condition holds.</summary>
		public static bool Run(float seconds, Func<bool> until = null)
		{
			Stopwatch sw = Stopwatch.StartNew();
			while (sw.Elapsed.TotalSeconds < seconds && !QuitRequested)
			{
				if (until != null && until()) return true;
				double frameStart = sw.Elapsed.TotalMilliseconds;
				Step();
				int rest = (int)(1000.0 / FrameRate - (sw.Elapsed.TotalMilliseconds - frameStart));
				if (rest > 0) System.Threading.Thread.Sleep(rest);
			}
			return until != null && until();
		}

		static void StepFrame(float dt)
		{
			Time.Advance(dt);
			Input.BeginFrame();
			foreach (MonoBehaviour mb in ActiveScripts())
				if (!mb.started && !mb.destroyed) { mb.started = true; Message(mb, "Start"); }
			// FixedUpdate runs exactly once a frame, with that frame's time step. Unity runs it
			// zero or more times a frame at the fixed step Time.fixedDeltaTime, 0.02 s by default.
			Each("FixedUpdate");
			Each("Update");
			RunCoroutines(false);
			foreach (KeyValuePair<float, Action> d in delays.ToArray())
				if (Time.time >= d.Key) { delays.Remove(d); d.Value(); }
			RunInvokes();
			Each("LateUpdate");
			// OnGUI is called once a frame here, whereas Unity calls it once for each GUI event,
			// so several times a frame.
			Each("OnGUI");
			RunCoroutines(true);
			foreach (Object o in destroyQueue.ToArray()) DestroyNow(o);
			destroyQueue.Clear();
		}

		static void Each(string message)
		{
			foreach (MonoBehaviour mb in ActiveScripts())
				if (mb.started && !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy) Message(mb, message);
		}
	}

	public class YieldInstruction {}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float Seconds;
		public WaitForSeconds(float seconds) { Seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction {}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() {}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour Owner;
		internal readonly IEnumerator Routine;
		internal readonly string MethodName;
		internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
		internal object Waiting;
		internal float ResumeAt;
		internal int YieldFrame;
		internal bool Done;
		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Owner = owner; Routine = routine; MethodName = methodName; Stack.Push(routine);
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool done;
		internal Action onAllow;
		bool allow = true;
		public bool isDone { get { return done; } }
		/// <summary>
		/// Fixed values: 0.5 while activation is allowed and not done, 0.9 while it is held back, 1
		/// when done. Unity reports real loading progress, which stops at 0.9 while
		/// allowSceneActivation is false.
		/// </summary>
		public float progress { get { return done ? 1f : (allow ? 0.5f : 0.9f); } }
		/// <summary>
		/// Stored but never read here; Unity uses it to order pending asynchronous operations.
		/// </summary>
		public int priority { get; set; }
		public bool allowSceneActivation
		{
			get { return allow; }
			set { allow = value; if (value && onAllow != null) { Action a = onAllow; onAllow = null; a(); } }
		}
		public event Action<AsyncOperation> completed;
		internal void Complete() { done = true; if (completed != null) completed(this); }
	}

	public static class Time
	{
		static float timeScaleValue = 1f;
		public static float time { get; private set; }
		public static float deltaTime { get; private set; } = 1f / Engine.FrameRate;
		public static float unscaledTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }
		public static float timeScale { get { return timeScaleValue; } set { timeScaleValue = Math.Max(0f, value); } }

		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledTime += dt;
			// Advances by the frame step, so Step(float) makes it simulated time and the 0.1 s cap
			// makes it lag after slow frames. Unity's realtimeSinceStartup comes from the real
			// clock.
			realtimeSinceStartup += dt;
			deltaTime = dt * timeScaleValue;
			time += deltaTime;
		}
	}
}
