// Stand-in for the Unity engine: the frame loop, messages, coroutines, Time, Input, Screen, Application,
// AsyncOperation, PlayerPrefs and Debug.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	// The engine's inner state and the frame loop (driven by EngineHost).
	internal static class Engine
	{
		internal static readonly List<GameObject> roots = new List<GameObject>();
		internal static readonly List<Object> pendingDestroy = new List<Object>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<AsyncOperation> pendingOps = new List<AsyncOperation>();
		internal static readonly List<WWW> pendingWWW = new List<WWW>();
		internal static int tick;
		static HashSet<Renderer> visible = new HashSet<Renderer>();
		static readonly Dictionary<(Type, string), MethodInfo> msgCache = new Dictionary<(Type, string), MethodInfo>();
		const BindingFlags Own = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static void Report(Exception e)
		{
			EngineHost.Exceptions.Add(e);
			Console.WriteLine("Exception: " + e);
		}

		// The most derived parameterless instance method of that name, any visibility.
		static MethodInfo Msg(Type t, string name)
		{
			MethodInfo m;
			if (msgCache.TryGetValue((t, name), out m)) return m;
			for (Type x = t; m == null && x != null && x != typeof(MonoBehaviour); x = x.BaseType)
				m = x.GetMethod(name, Own, null, Type.EmptyTypes, null);
			return msgCache[(t, name)] = m;
		}
		internal static void Call(MonoBehaviour b, string name)
		{
			MethodInfo m = Msg(b.GetType(), name);
			// A message written as a coroutine runs as one, like Unity.
			IEnumerator r = m == null ? null : Invoke(m, b, null) as IEnumerator;
			if (r != null) b.StartCoroutine(r);
		}
		static object Invoke(MethodInfo m, object target, object[] args)
		{
			try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
			catch (Exception e) { Report(e); return null; }
		}

		// SendMessage: every MonoBehaviour of the object; a one-parameter receiver gets the value.
		internal static void Send(GameObject go, string name, object value, bool hasValue)
		{
			if (string.IsNullOrEmpty(name)) return;
			foreach (Component c in go.comps.ToArray())
			{
				if (!(c is MonoBehaviour) || !Object.Alive(c)) continue;
				MethodInfo m = Receiver(c.GetType(), name, hasValue ? value?.GetType() ?? typeof(void) : null);
				if (m != null) Invoke(m, c, m.GetParameters().Length == 1 ? new[] { value } : null);
			}
		}
		static readonly Dictionary<(Type, string, Type), MethodInfo> sendCache = new Dictionary<(Type, string, Type), MethodInfo>();
		// arg: the value's type, typeof(void) for null, null for no value.
		static MethodInfo Receiver(Type t, string name, Type arg)
		{
			MethodInfo found;
			if (sendCache.TryGetValue((t, name, arg), out found)) return found;
			for (Type x = t; found == null && x != null && x != typeof(MonoBehaviour); x = x.BaseType)
			{
				MethodInfo zero = null;
				foreach (MethodInfo m in x.GetMethods(Own))
				{
					if (m.Name != name) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0) zero = m;
					else if (ps.Length == 1 && arg != null && (arg == typeof(void) || ps[0].ParameterType.IsAssignableFrom(arg))) found = m;
				}
				found = found ?? zero;
			}
			return sendCache[(t, name, arg)] = found;
		}

		// Brings a behaviour's Awake/OnEnable/OnDisable state in line with its object and enabled flag.
		internal static void Sync(MonoBehaviour b)
		{
			if (b.destroyed) return;
			bool live = b.go.Live;
			if (live && !b.awoken)
			{
				b.awoken = true;
				Call(b, "Awake");
				if (b.destroyed) return;
				live = b.go.Live;
			}
			bool want = live && b.en;
			if (want && !b.onState) { b.onState = true; Call(b, "OnEnable"); }
			else if (!want && b.onState) { b.onState = false; Call(b, "OnDisable"); }
		}
		internal static void Refresh(GameObject go)
		{
			if (go.destroyed) return;
			foreach (Component c in go.comps.ToArray())
				if (c is MonoBehaviour) Sync((MonoBehaviour)c);
			foreach (Transform k in go.transform.kids.ToArray()) Refresh(k.go);
		}

		// OnDisable then OnDestroy (for awoken behaviours), the object first, then its children.
		internal static void DestroyCallbacks(Transform t)
		{
			foreach (Component c in t.go.comps.ToArray())
				if (c is MonoBehaviour) Finish((MonoBehaviour)c);
			foreach (Transform k in t.kids.ToArray()) DestroyCallbacks(k);
		}
		internal static void Finish(MonoBehaviour b)
		{
			if (b.destroyed) return;
			if (b.onState) { b.onState = false; Call(b, "OnDisable"); }
			if (b.awoken) { b.awoken = false; Call(b, "OnDestroy"); }
		}

		static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> l = new List<MonoBehaviour>();
			foreach (GameObject r in roots.ToArray()) Walk(r.transform, l);
			return l;
		}
		static void Walk(Transform t, List<MonoBehaviour> l)
		{
			if (!t.go.activeSelf || t.go.template) return;
			foreach (Component c in t.go.comps) if (c is MonoBehaviour) l.Add((MonoBehaviour)c);
			foreach (Transform k in t.kids) Walk(k, l);
		}
		static bool Ready(MonoBehaviour b) { return !b.destroyed && b.en && b.started && b.go.Live; }

		internal static void Frame()
		{
			tick++;
			WWW.WaitAll(pendingWWW);
			foreach (AsyncOperation op in pendingOps.ToArray()) { pendingOps.Remove(op); op.Run(); }
			foreach (MonoBehaviour b in Behaviours())
				if (!b.started && !b.destroyed && b.en && b.go.Live) { b.started = true; Call(b, "Start"); }
			List<MonoBehaviour> all = Behaviours();
			// FixedUpdate runs exactly once per frame here. Unity instead runs it on its own fixed
			// timestep, which can mean no calls or several calls in one frame.
			foreach (MonoBehaviour b in all) if (Ready(b)) Call(b, "FixedUpdate");
			foreach (MonoBehaviour b in all) if (Ready(b)) Call(b, "Update");
			StepCoroutines(false);
			foreach (MonoBehaviour b in all) if (Ready(b)) Call(b, "LateUpdate");
			StepCoroutines(true);
			Visibility();
			foreach (Object o in pendingDestroy.ToArray()) { pendingDestroy.Remove(o); Object.DestroyImmediate(o); }
			Time.frameCount++;
			Time.time += Time.deltaTime;
		}

		static void StepCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done) continue;
				if (!Object.Alive(c.owner) || !c.owner.go.Live) { c.done = true; continue; }
				if ((c.wait is WaitForEndOfFrame) != endOfFrame) continue;
				if (!endOfFrame && (c.tick >= tick || c.wait is AsyncOperation && !((AsyncOperation)c.wait).isDone
					|| c.wait is Coroutine && !((Coroutine)c.wait).done)) continue;
				c.Step();
			}
			coroutines.RemoveAll(c => c.done);
		}

		// Every active object with a renderer counts as visible; OnBecameVisible when it becomes so.
		static void Visibility()
		{
			HashSet<Renderer> now = new HashSet<Renderer>();
			foreach (GameObject r in roots.ToArray()) FindRenderers(r.transform, now);
			// No camera or frustum test is made, and nothing is called when a renderer drops out
			// of the set. Unity checks each camera's view and sends OnBecameInvisible when a
			// renderer leaves it.
			foreach (Renderer rd in now)
				if (!visible.Contains(rd))
					foreach (Component c in rd.go.comps.ToArray())
						if (c is MonoBehaviour && Object.Alive(c)) Call((MonoBehaviour)c, "OnBecameVisible");
			visible = now;
		}
		static void FindRenderers(Transform t, HashSet<Renderer> s)
		{
			if (!t.go.activeSelf || t.go.template) return;
			foreach (Component c in t.go.comps) if (c is Renderer) { s.Add((Renderer)c); break; }
			foreach (Transform k in t.kids) FindRenderers(k, s);
		}

		// "A/B/C" from the roots; inactive objects too when asked.
		internal static GameObject FindPath(string path, bool inactive)
		{
			string[] parts = path.Split('/');
			List<Transform> level = new List<Transform>();
			foreach (GameObject r in roots) level.Add(r.transform);
			Transform found = null;
			foreach (string p in parts)
			{
				found = null;
				foreach (Transform t in level)
					if (t.go.name == p && (inactive || t.go.activeSelf)) { found = t; break; }
				if (found == null) return null;
				level = found.kids;
			}
			return found == null ? null : found.go;
		}
	}

	public sealed class Coroutine
	{
		internal readonly MonoBehaviour owner;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal object wait;
		internal int tick;
		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

		// Runs until the next yield; a yielded IEnumerator runs to its end first.
		internal void Step()
		{
			while (stack.Count > 0)
			{
				IEnumerator top = stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Engine.Report(e); break; }
				if (!more) { stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator) { stack.Push((IEnumerator)y); continue; }
				wait = y;
				tick = Engine.tick;
				return;
			}
			done = true;
		}
	}

	public sealed class WaitForEndOfFrame { }

	public class AsyncOperation
	{
		readonly Action run;
		internal AsyncOperation(Action run) { this.run = run; }
		public bool isDone { get; private set; }
		/// <summary>
		/// Progress jumps from 0 to 1 when the operation runs. Unity reports fractional progress
		/// while loading.
		/// </summary>
		public float progress { get { return isDone ? 1 : 0; } }
		internal void Run() { run(); isDone = true; }
	}

	public static class Time
	{
		/// <summary>
		/// Every frame lasts a fixed sixtieth of a second here. Unity measures the real time each
		/// frame took.
		/// </summary>
		public static float deltaTime { get { return 1f / 60f; } }
		public static float time { get; internal set; }
		/// <summary>
		/// This returns game time, which moves only as frames run. In Unity it is wall-clock time
		/// since startup and keeps advancing between frames.
		/// </summary>
		public static float realtimeSinceStartup { get { return time; } }
		public static int frameCount { get; internal set; }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}
	/// <summary>
	/// The stub always reports zero user acceleration, whereas Unity reads the device's gyroscope.
	/// </summary>
	public sealed class Gyroscope { public Vector3 userAcceleration { get { return Vector3.zero; } } }

	// Set by EngineHost.
	public static class Input
	{
		internal static bool down;
		internal static int downTick = -1;
		static readonly Gyroscope gyroscope = new Gyroscope();
		public static Vector3 mousePosition { get; internal set; }
		public static Touch[] touches { get; internal set; } = new Touch[0];
		/// <summary>
		/// Only button 0 is ever reported as pressed, while Unity tracks each mouse button
		/// separately.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && down; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && down && downTick == Engine.tick; }
		public static Gyroscope gyro { get { return gyroscope; } }
		/// <summary>
		/// Always a device lying flat and still, whereas Unity reads the accelerometer.
		/// </summary>
		public static Vector3 acceleration { get { return new Vector3(0, 0, -1); } }
	}

	public static class Screen
	{
		/// <summary>
		/// The screen is a fixed 768 by 1024 pixels. Unity reports the actual screen or window
		/// size.
		/// </summary>
		public static int width { get { return 768; } }
		public static int height { get { return 1024; } }
	}

	public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, WindowsWebPlayer = 5 }
	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

	public static class Application
	{
		public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.Android;
		/// <summary>
		/// Always false here, even where Unity would be running in the editor and return true.
		/// </summary>
		public static bool isEditor { get { return false; } }
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
		public static int levelCount { get { return Tables.SceneCount(); } }
		/// <summary>
		/// The URL is only printed, not opened as Unity would.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
		// The scene is built at the start of the next frame.
		public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
		{
			AsyncOperation op = new AsyncOperation(() => Tables.BuildScene(levelName));
			Engine.pendingOps.Add(op);
			return op;
		}
	}

	// Kept in a JSON file of key → string or int.
	public static class PlayerPrefs
	{
		static string file = "playerprefs.json";
		static Dictionary<string, JsonElement> data;
		internal static string path { get { return file; } set { file = value; data = null; } }

		static Dictionary<string, JsonElement> Data
		{
			get
			{
				if (data == null)
					data = File.Exists(file) && new FileInfo(file).Length > 0 ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file)) : new Dictionary<string, JsonElement>();
				return data;
			}
		}
		public static string GetString(string key, string defaultValue)
		{
			JsonElement v;
			return Data.TryGetValue(key, out v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
		}
		public static int GetInt(string key, int defaultValue)
		{
			JsonElement v;
			return Data.TryGetValue(key, out v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : defaultValue;
		}
		public static void SetString(string key, string value) { Data[key] = JsonSerializer.SerializeToElement(value ?? ""); }
		public static void SetInt(string key, int value) { Data[key] = JsonSerializer.SerializeToElement(value); }
		public static void Save() { File.WriteAllText(file, JsonSerializer.Serialize(Data)); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
	}
}
