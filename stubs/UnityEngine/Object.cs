// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour and Transform
// (lifetime, null semantics of destroyed objects, hierarchy, components, activation, messages).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSave = 52 }
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public class Object
	{
		internal bool destroyed;
		string objName = "";
		public virtual string name { get { return objName; } set { objName = value; } }
		public HideFlags hideFlags { get; set; }

		internal static bool Alive(Object o) { return (object)o != null && !o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = !Alive(a), bn = !Alive(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return Alive(o); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static Object Instantiate(Object original)
		{
			if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject go = original as GameObject;
			Component comp = original as Component;
			if (comp != null) go = comp.gameObject;
			if (go == null)
			{
				Object copy = (Object)original.MemberwiseClone();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject clone = Cloner.Clone(go);
			return comp == null ? clone : clone.comps[go.comps.IndexOf(comp)];
		}
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object o = Instantiate(original);
			Transform t = o is GameObject ? ((GameObject)o).transform : ((Component)o).transform;
			t.position = position;
			t.localRotation = rotation;
			return o;
		}

		// Deferred to the end of the current frame.
		public static void Destroy(Object obj)
		{
			if (Alive(obj) && !Engine.pendingDestroy.Contains(obj)) Engine.pendingDestroy.Add(obj);
		}
		public static void DestroyImmediate(Object obj) { if (Alive(obj)) obj.DoDestroy(); }
		internal virtual void DoDestroy() { destroyed = true; }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.Root().gameObject.dontDestroy = true;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> comps = new List<Component>();
		internal bool activeSelf = true, template, dontDestroy;
		readonly Transform tr;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		// A template (prefab, or a scene being built) is outside the world: no messages until released.
		internal GameObject(string name, bool template)
		{
			this.name = name;
			this.template = template;
			tr = new Transform();
			tr.go = this;
			comps.Add(tr);
			if (!template) Engine.roots.Add(this);
		}

		public Transform transform { get { return tr; } }
		public GameObject gameObject { get { return this; } }
		public bool active { get { return activeSelf; } set { activeSelf = value; Engine.Refresh(this); } }

		// Active itself and all ancestors, and not part of a template.
		internal bool Live
		{
			get
			{
				if (destroyed) return false;
				for (Transform t = tr; t != null; t = t.par)
					if (!t.go.activeSelf || t.go.template) return false;
				return true;
			}
		}

		public T GetComponent<T>()
		{
			foreach (Component c in comps) if (c is T) return (T)(object)c;
			return default(T);
		}
		internal Component GetComponent(Type t)
		{
			foreach (Component c in comps) if (t.IsInstanceOfType(c)) return c;
			return null;
		}
		public T[] GetComponents<T>()
		{
			List<T> l = new List<T>();
			foreach (Component c in comps) if (c is T) l.Add((T)(object)c);
			return l.ToArray();
		}
		public T GetComponentInChildren<T>()
		{
			T[] a = GetComponentsInChildren<T>();
			return a.Length > 0 ? a[0] : default(T);
		}
		// Self first, depth-first, inactive objects (and their subtrees) skipped.
		public T[] GetComponentsInChildren<T>()
		{
			List<T> l = new List<T>();
			for (Transform t = tr.par; t != null; t = t.par) if (!t.go.activeSelf) return l.ToArray();
			Collect(tr, l);
			return l.ToArray();
		}
		static void Collect<T>(Transform t, List<T> l)
		{
			if (!t.go.activeSelf) return;
			foreach (Component c in t.go.comps) if (c is T) l.Add((T)(object)c);
			foreach (Transform k in t.kids) Collect(k, l);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type rt in new[] { rc.m_Type0, rc.m_Type1 })
					if (rt != null && GetComponent(rt) == null) AddComponent(rt);
			Component c = Attach(type);
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null) Engine.Sync(b);
			return c;
		}
		internal Component Attach(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			comps.Add(c);
			return c;
		}

		// "/A/B" from the roots, or a plain name anywhere among active objects.
		public static GameObject Find(string name)
		{
			if (name.StartsWith("/")) return Engine.FindPath(name.Substring(1), false);
			if (name.Contains("/")) return Engine.FindPath(name, false);
			foreach (GameObject r in Engine.roots.ToArray())
			{
				GameObject g = FindName(r.tr, name);
				if (g != null) return g;
			}
			return null;
		}
		static GameObject FindName(Transform t, string name)
		{
			if (!t.go.activeSelf) return null;
			if (t.go.name == name) return t.go;
			foreach (Transform k in t.kids) { GameObject g = FindName(k, name); if (g != null) return g; }
			return null;
		}

		public void SendMessage(string methodName) { Engine.Send(this, methodName, null, false); }
		public void SendMessage(string methodName, object value) { Engine.Send(this, methodName, value, true); }
		/// <summary>
		/// This stub ignores the options argument, so this overload takes the same path as the
		/// two-argument one. In Unity, DontRequireReceiver stops the error that is logged when no
		/// component has the method.
		/// </summary>
		public void SendMessage(string methodName, object value, SendMessageOptions options) { Engine.Send(this, methodName, value, true); }

		public void SetActiveRecursively(bool state)
		{
			SetFlags(tr, state);
			Engine.Refresh(this);
		}
		static void SetFlags(Transform t, bool state)
		{
			t.go.activeSelf = state;
			foreach (Transform k in t.kids) SetFlags(k, state);
		}

		internal override void DoDestroy()
		{
			Engine.DestroyCallbacks(tr);
			if (tr.par != null) tr.par.kids.Remove(tr);
			else Engine.roots.Remove(this);
			MarkDestroyed(tr);
		}
		static void MarkDestroyed(Transform t)
		{
			foreach (Transform k in t.kids) MarkDestroyed(k);
			foreach (Component c in t.go.comps) c.destroyed = true;
			t.go.destroyed = true;
		}
	}

	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go == null ? null : go.transform; } }
		public override string name { get { return go.name; } set { go.name = value; } }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
		public void SendMessage(string methodName) { go.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { go.SendMessage(methodName, value); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { go.SendMessage(methodName, value, options); }

		internal override void DoDestroy()
		{
			// This stub silently skips destroying a Transform. Unity also refuses, but it logs an
			// error.
			if (this is Transform) return;
			MonoBehaviour b = this as MonoBehaviour;
			if (b != null) Engine.Finish(b);
			go.comps.Remove(this);
			destroyed = true;
		}
	}

	public class Behaviour : Component
	{
		internal bool en = true;
		public bool enabled
		{
			get { return en; }
			set
			{
				if (en == value) return;
				en = value;
				MonoBehaviour b = this as MonoBehaviour;
				if (b != null) Engine.Sync(b);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, onState;
		// The first step runs at once, like Unity; the rest in the frame loop.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			// On an inactive object this stub returns null silently. Unity also returns null, but
			// it logs an error that the coroutine could not be started.
			if (!go.Live) return null;
			Coroutine c = new Coroutine(this, routine);
			c.Step();
			if (!c.done) Engine.coroutines.Add(c);
			return c;
		}
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform par;
		internal readonly List<Transform> kids = new List<Transform>();
		internal Vector3 lp, ls = Vector3.one;
		internal Quaternion lr = Quaternion.identity;

		public Vector3 localPosition { get { return lp; } set { lp = value; } }
		public Quaternion localRotation { get { return lr; } set { lr = value; } }
		public Vector3 localScale { get { return ls; } set { ls = value; } }
		public Vector3 position
		{
			get { return par == null ? lp : par.TransformPoint(lp); }
			set { lp = par == null ? value : par.InverseTransformPoint(value); }
		}
		internal Quaternion rotation { get { return par == null ? lr : Quaternion.Mul(par.rotation, lr); } }
		internal Vector3 lossyScale { get { return par == null ? ls : Vector3.Scale(par.lossyScale, ls); } }

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 w = lr.Rotate(Vector3.Scale(ls, p)) + lp;
			return par == null ? w : par.TransformPoint(w);
		}
		internal Vector3 InverseTransformPoint(Vector3 w)
		{
			if (par != null) w = par.InverseTransformPoint(w);
			Vector3 v = lr.Inverse().Rotate(w - lp);
			return new Vector3(Div(v.x, ls.x), Div(v.y, ls.y), Div(v.z, ls.z));
		}
		static float Div(float a, float b) { return b == 0 ? 0 : a / b; }
		internal Transform Root() { Transform t = this; while (t.par != null) t = t.par; return t; }

		// Setting the parent keeps the world position, rotation and scale.
		public Transform parent { get { return par; } set { SetParent(value, true); } }
		internal void SetParent(Transform p, bool keepWorld)
		{
			if (!Alive(p)) p = null;
			if (ReferenceEquals(p, par)) return;
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			if (par != null) par.kids.Remove(this);
			else Engine.roots.Remove(go);
			par = p;
			if (p != null) p.kids.Add(this);
			else if (!go.template) Engine.roots.Add(go);
			if (keepWorld)
			{
				lp = p == null ? wp : p.InverseTransformPoint(wp);
				lr = p == null ? wr : Quaternion.Mul(p.rotation.Inverse(), wr);
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				ls = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
			}
			Engine.Refresh(go);
		}

		public IEnumerator GetEnumerator() { return kids.ToArray().GetEnumerator(); }
	}
}
