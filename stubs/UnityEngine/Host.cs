// Stand-in for the Unity engine: the host API (not Unity's), used by host/ and tests to load scenes, run
// frames, find and click objects, move the pointer and list what is on screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UnityEngine
{
	public static class EngineHost
	{
		// Folder of the scene and prefab tables (see Assets.cs).
		public static string ResourcesPath { get; set; } = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");
		// The PlayerPrefs file.
		public static string PrefsPath { get { return PlayerPrefs.path; } set { PlayerPrefs.path = value; } }
		public static RuntimePlatform Platform { get { return Application.platform; } set { Application.platform = value; } }
		// Exceptions thrown by scripts called from the engine (they are printed and the frame goes on).
		public static readonly List<Exception> Exceptions = new List<Exception>();
		// Each gives a short description of a component ("text: Play", "sprite: button") or null.
		public static readonly List<Func<Component, string>> Describers = new List<Func<Component, string>>();
		// Clicks an object (set by the 2D Toolkit stand-in).
		public static Action<GameObject> Clicker;
		public static Touch[] Touches { get { return Input.touches; } set { Input.touches = value ?? new Touch[0]; } }

		// Builds the scene table; a non-additive load first destroys the roots not kept by DontDestroyOnLoad.
		public static void LoadScene(string name, bool additive = false)
		{
			if (!additive)
				foreach (GameObject r in Engine.roots.ToArray())
					if (!r.dontDestroy) Object.DestroyImmediate(r);
			Tables.BuildScene(name);
		}

		public static void RunFrames(int n)
		{
			for (int i = 0; i < n; i++) Engine.Frame();
		}

		// By path "A/B/C" (or "/A/B/C") from the roots, inactive objects included.
		public static GameObject Find(string path)
		{
			return Engine.FindPath(path.TrimStart('/'), true);
		}

		public static bool Click(string path)
		{
			GameObject g = Find(path);
			if (g == null || Clicker == null) return false;
			Clicker(g);
			return true;
		}

		// In world units through Camera.main (screen pixels if world is false or there is no camera).
		public static void SetPointer(float x, float y, bool down, bool world = true)
		{
			Vector3 p = new Vector3(x, y, 0);
			Camera cam = Camera.main;
			if (world && cam != null) p = cam.WorldToScreenPoint(p);
			Input.mousePosition = new Vector3(p.x, p.y, 0);
			if (down && !Input.down) Input.downTick = Engine.tick + 1;
			Input.down = down;
		}

		// Each active object in hierarchy order: its path, world position and the describers' texts.
		public static string Screen()
		{
			StringBuilder sb = new StringBuilder();
			foreach (GameObject r in Engine.roots.ToArray()) List(r.transform, "", sb);
			return sb.ToString();
		}
		static void List(Transform t, string parent, StringBuilder sb)
		{
			if (!t.go.activeSelf) return;
			string path = parent + t.go.name;
			Vector3 p = t.position;
			sb.Append(path).Append(string.Format(CultureInfo.InvariantCulture, " ({0:0.##}, {1:0.##})", p.x, p.y));
			foreach (Component c in t.go.comps)
				foreach (Func<Component, string> d in Describers)
				{
					string s = d(c);
					if (!string.IsNullOrEmpty(s)) sb.Append(' ').Append(s);
				}
			sb.Append('\n');
			foreach (Transform k in t.kids.ToArray()) List(k, path + "/", sb);
		}

		// Back to a fresh start: every object destroyed, time, input and loaded tables cleared.
		public static void Reset()
		{
			foreach (GameObject r in Engine.roots.ToArray()) Object.DestroyImmediate(r);
			Engine.pendingDestroy.Clear();
			Engine.coroutines.Clear();
			Engine.pendingOps.Clear();
			Tables.Clear();
			Time.time = 0;
			Time.frameCount = 0;
			Input.down = false;
			Input.touches = new Touch[0];
			Exceptions.Clear();
		}
	}
}
