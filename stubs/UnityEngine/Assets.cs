// Stand-in for the Unity engine: Resources, the scene and prefab tables, and Instantiate's copy.
//
// Table format (plain JSON, under EngineHost.ResourcesPath, default <app folder>/Resources):
//   scenes/<scene>.json   a list of root objects: [ OBJECT, ... ]
//   prefabs.json          prefabs by the path given to Resources.Load: { "Prefabs/Matchable1": OBJECT, ... }
// OBJECT:
//   { "name": "Window", "active": true,                      (active defaults to true)
//     "position": [x, y, z], "scale": [x, y, z], "rotation": [x, y, z],   (local; rotation in degrees; optional)
//     "components": [ { "type": "ClassName", "enabled": true, "fields": { "field": VALUE, ... } } ],
//     "children": [ OBJECT, ... ] }
// "type" is a class name found in the loaded assemblies (project, plug-ins or engine, e.g. "Camera").
// "fields" sets fields (any visibility, base classes too) or settable properties. VALUE:
//   a number, string or bool; an enum by name or number; a list [..] for arrays and lists; [x, y(, z(, w))]
//   for Vector2/3/4, Color (r, g, b(, a)) and Rect; an object { "field": VALUE } for a plain serializable class;
//   null (keeps the field null);
//   { "ref": "Root/Child/Leaf" }: an object of the same table by path (first part a root name; in a prefab the
//     prefab's own root), given as the GameObject, its Transform or its component of the field's type;
//   { "prefab": "Prefabs/X" }: the prefab of that path (as Resources.Load gives it), same conversions.
// Components the table creates get every public or [SerializeField] field of an engine-object type that the
// table leaves unset filled with a blank: a child GameObject named after the field carrying the field's
// component type (GameObject fields: a plain child; Transform fields: the child's transform), itself filled
// the same way, up to 3 levels deep; other engine objects (Material, Texture2D, ...) blank instances; arrays
// and lists stay as they are. Prefabs are inactive templates (no messages); Instantiate gives live copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
	public static class Resources
	{
		// A prefab of the table, else a TextAsset of a file of that name under Resources, else a blank GameObject.
		public static Object Load(string path)
		{
			GameObject p = Tables.Prefab(path);
			if (p != null) return p;
			Object o;
			if (Tables.blanks.TryGetValue(path, out o)) return o;
			string file = new[] { "", ".txt", ".json", ".bytes" }.Select(e => Path.Combine(EngineHost.ResourcesPath, path + e)).FirstOrDefault(File.Exists);
			if (file != null) o = new TextAsset { name = Path.GetFileNameWithoutExtension(file), data = File.ReadAllBytes(file) };
			else o = new GameObject(Path.GetFileName(path), true);
			return Tables.blanks[path] = o;
		}
		// The same, or a blank object of type T (a texture, material, clip or empty text) of that name.
		public static T Load<T>(string path) where T : Object
		{
			Object o = Load(path);
			if (o is T) return (T)o;
			if (o is GameObject && typeof(Component).IsAssignableFrom(typeof(T)) && ((GameObject)o).GetComponent<T>() != null)
				return ((GameObject)o).GetComponent<T>();
			Type t = Tables.Concrete(typeof(T));
			if (t == null || typeof(Component).IsAssignableFrom(t)) return null;
			T blank = (T)Tables.New(t);
			blank.name = Path.GetFileName(path);
			return blank;
		}
	}

	internal static class Tables
	{
		internal static readonly Dictionary<string, Object> blanks = new Dictionary<string, Object>();
		static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		static Dictionary<string, JsonElement> prefabTable;
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
		static readonly Dictionary<Type, Type> concrete = new Dictionary<Type, Type>();
		const BindingFlags Own = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static void Clear() { blanks.Clear(); prefabs.Clear(); prefabTable = null; }

		internal static int SceneCount()
		{
			string dir = Path.Combine(EngineHost.ResourcesPath, "scenes");
			return Directory.Exists(dir) ? Directory.GetFiles(dir, "*.json").Length : 0;
		}

		internal static GameObject Prefab(string path)
		{
			GameObject g;
			if (prefabs.TryGetValue(path, out g)) return g;
			if (prefabTable == null)
			{
				string file = Path.Combine(EngineHost.ResourcesPath, "prefabs.json");
				prefabTable = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file)) : new Dictionary<string, JsonElement>();
			}
			JsonElement e;
			if (!prefabTable.TryGetValue(path, out e)) return null;
			Builder b = new Builder();
			g = prefabs[path] = b.Build(e, null, "");
			b.Finish();
			return g;
		}

		internal static void BuildScene(string name)
		{
			string file = Path.Combine(EngineHost.ResourcesPath, "scenes", name + ".json");
			if (!File.Exists(file)) { Debug.LogError("scene not found: " + file); return; }
			Builder b = new Builder();
			List<GameObject> built = new List<GameObject>();
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
			{
				foreach (JsonElement e in doc.RootElement.EnumerateArray()) built.Add(b.Build(e, null, ""));
				b.Finish();
			}
			foreach (GameObject g in built) { g.template = false; Engine.roots.Add(g); }
			foreach (GameObject g in built) Engine.Refresh(g);
			Debug.Log("scene loaded: " + name);
		}

		internal static Type FindType(string name)
		{
			Type t;
			if (types.TryGetValue(name, out t)) return t;
			for (int pass = 0; pass < 2 && t == null; pass++)
			{
				// Second pass: assemblies not loaded yet but referenced by loaded ones (the plug-ins, say).
				if (pass == 1)
					foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
						foreach (AssemblyName r in a.GetReferencedAssemblies())
							try { Assembly.Load(r); } catch (Exception) { }
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
					if ((t = a.GetType(name)) != null) break;
				if (t == null)
					t = AllTypes().FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x));
			}
			return types[name] = t;
		}
		static IEnumerable<Type> AllTypes()
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] ts;
				try { ts = a.GetTypes(); }
				catch (ReflectionTypeLoadException e) { ts = e.Types.Where(x => x != null).ToArray(); }
				foreach (Type t in ts) yield return t;
			}
		}

		// An abstract type stands for its subclass of the shortest name (tk2dBaseSprite -> tk2dSprite).
		internal static Type Concrete(Type t)
		{
			if (!t.IsAbstract) return t;
			Type c;
			if (!concrete.TryGetValue(t, out c))
				concrete[t] = c = AllTypes().Where(x => !x.IsAbstract && t.IsAssignableFrom(x) && x.GetConstructor(Type.EmptyTypes) != null)
					.OrderBy(x => x.Name.Length).ThenBy(x => x.Name, StringComparer.Ordinal).FirstOrDefault();
			return c;
		}
		internal static object New(Type t)
		{
			if (t == typeof(Material)) return new Material((Shader)null);
			if (t == typeof(Texture2D)) return new Texture2D(1, 1);
			return t.GetConstructor(Own & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
		}

		internal static bool Serialized(FieldInfo f)
		{
			return !f.IsStatic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));
		}

		// Builds an object table entry as a template (no messages); Finish sets the fields.
		sealed class Builder
		{
			readonly Dictionary<string, GameObject> paths = new Dictionary<string, GameObject>();
			readonly List<KeyValuePair<Component, JsonElement>> pending = new List<KeyValuePair<Component, JsonElement>>();
			readonly List<Component> created = new List<Component>();
			readonly HashSet<(Component, string)> set = new HashSet<(Component, string)>();

			internal GameObject Build(JsonElement e, Transform parent, string parentPath)
			{
				JsonElement v;
				string name = e.TryGetProperty("name", out v) ? v.GetString() : "GameObject";
				GameObject g = new GameObject(name, true);
				if (parent != null) { g.transform.SetParent(parent, false); g.template = false; }
				string path = parentPath == "" ? name : parentPath + "/" + name;
				if (!paths.ContainsKey(path)) paths[path] = g;
				if (e.TryGetProperty("active", out v)) g.activeSelf = v.GetBoolean();
				Transform t = g.transform;
				if (e.TryGetProperty("position", out v)) t.lp = (Vector3)Convert(v, typeof(Vector3));
				if (e.TryGetProperty("scale", out v)) t.ls = (Vector3)Convert(v, typeof(Vector3));
				if (e.TryGetProperty("rotation", out v)) t.lr = Quaternion.Euler((Vector3)Convert(v, typeof(Vector3)));
				if (e.TryGetProperty("components", out v))
					foreach (JsonElement ce in v.EnumerateArray())
					{
						string tn = ce.GetProperty("type").GetString();
						Type ct = FindType(tn);
						if (ct == null) { Debug.LogError("unknown component type " + tn + " on " + path); continue; }
						// An engine component already added through RequireComponent is reused.
						Component c = ct == typeof(Transform) ? t
							: (typeof(MonoBehaviour).IsAssignableFrom(ct) ? null : g.comps.FirstOrDefault(x => x.GetType() == ct)) ?? g.AddComponent(ct);
						created.Add(c);
						JsonElement x;
						if (ce.TryGetProperty("enabled", out x) && c is Behaviour) ((Behaviour)c).en = x.GetBoolean();
						if (ce.TryGetProperty("fields", out x)) pending.Add(new KeyValuePair<Component, JsonElement>(c, x));
					}
				if (e.TryGetProperty("children", out v))
					foreach (JsonElement ke in v.EnumerateArray()) Build(ke, t, path);
				return g;
			}

			internal void Finish()
			{
				foreach (KeyValuePair<Component, JsonElement> p in pending)
					foreach (JsonProperty fp in p.Value.EnumerateObject())
					{
						set.Add((p.Key, fp.Name));
						SetMember(p.Key, fp.Name, fp.Value);
					}
				foreach (Component c in created.ToArray()) Fill(c, 0);
			}

			void SetMember(object target, string name, JsonElement v)
			{
				try
				{
					for (Type x = target.GetType(); x != null; x = x.BaseType)
					{
						FieldInfo f = x.GetField(name, Own);
						if (f != null) { f.SetValue(target, Convert(v, f.FieldType)); return; }
						PropertyInfo pi = x.GetProperty(name, Own);
						if (pi != null && pi.CanWrite) { pi.SetValue(target, Convert(v, pi.PropertyType)); return; }
					}
					Debug.LogError("no field " + name + " on " + target.GetType().Name);
				}
				catch (Exception e) { Debug.LogError("bad value for " + target.GetType().Name + "." + name + ": " + e.Message); }
			}

			object Convert(JsonElement v, Type t)
			{
				JsonElement r;
				switch (v.ValueKind)
				{
					case JsonValueKind.Null: return t.IsValueType ? Activator.CreateInstance(t) : null;
					case JsonValueKind.True: case JsonValueKind.False: return v.GetBoolean();
					case JsonValueKind.String:
						if (t.IsEnum) return Enum.Parse(t, v.GetString(), true);
						return v.GetString();
					case JsonValueKind.Number:
						if (t.IsEnum) return Enum.ToObject(t, v.GetInt64());
						return System.Convert.ChangeType(v.GetDecimal(), t == typeof(object) ? typeof(double) : t, System.Globalization.CultureInfo.InvariantCulture);
					case JsonValueKind.Array:
						if (t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Vector4) || t == typeof(Color) || t == typeof(Rect) || t == typeof(Quaternion))
						{
							float[] n = v.EnumerateArray().Select(x => x.GetSingle()).ToArray();
							Func<int, float, float> at = (i, d) => i < n.Length ? n[i] : d;
							if (t == typeof(Vector2)) return new Vector2(at(0, 0), at(1, 0));
							if (t == typeof(Vector3)) return new Vector3(at(0, 0), at(1, 0), at(2, 0));
							if (t == typeof(Vector4)) return new Vector4(at(0, 0), at(1, 0), at(2, 0), at(3, 0));
							if (t == typeof(Color)) return new Color(at(0, 0), at(1, 0), at(2, 0), at(3, 1));
							if (t == typeof(Quaternion)) return Quaternion.Euler(at(0, 0), at(1, 0), at(2, 0));
							return new Rect(at(0, 0), at(1, 0), at(2, 0), at(3, 0));
						}
						Type et = t.IsArray ? t.GetElementType() : t.IsGenericType ? t.GetGenericArguments()[0] : typeof(object);
						object[] items = v.EnumerateArray().Select(x => Convert(x, et)).ToArray();
						if (t.IsArray)
						{
							Array a = Array.CreateInstance(et, items.Length);
							for (int i = 0; i < items.Length; i++) a.SetValue(items[i], i);
							return a;
						}
						IList l = (IList)Activator.CreateInstance(t);
						foreach (object o in items) l.Add(o);
						return l;
					default:
						if (v.TryGetProperty("ref", out r))
						{
							GameObject g;
							if (paths.TryGetValue(r.GetString(), out g)) return As(g, t);
							Debug.LogError("no object " + r.GetString() + " in the table");
							return null;
						}
						if (v.TryGetProperty("prefab", out r)) return As(Prefab(r.GetString()), t);
						object obj = New(t);
						foreach (JsonProperty p in v.EnumerateObject()) SetMember(obj, p.Name, p.Value);
						return obj;
				}
			}

			static object As(GameObject g, Type t)
			{
				if (g == null || t.IsAssignableFrom(typeof(GameObject))) return g;
				return g.GetComponent(t);
			}

			// Blank objects for the unset serialized engine-object fields of project and plug-in components.
			void Fill(Component c, int depth)
			{
				if (depth >= 3) return;
				for (Type x = c.GetType(); x != null && x.Assembly != typeof(Object).Assembly; x = x.BaseType)
					foreach (FieldInfo f in x.GetFields(Own))
					{
						if (!Serialized(f) || f.IsDefined(typeof(HideInInspector), true) || !typeof(Object).IsAssignableFrom(f.FieldType)
							|| f.FieldType == typeof(Object) || set.Contains((c, f.Name)) || Object.Alive(f.GetValue(c) as Object)) continue;
						object b = Blank(f.FieldType, f.Name, c.transform, depth);
						if (b != null) f.SetValue(c, b);
					}
			}
			object Blank(Type t, string name, Transform parent, int depth)
			{
				Type ct = Concrete(t);
				if (ct == null) return null;
				if (!typeof(Component).IsAssignableFrom(ct) && ct != typeof(GameObject)) { Object o = (Object)New(ct); o.name = name; return o; }
				GameObject g = new GameObject(name, true);
				g.transform.SetParent(parent, false);
				g.template = false;
				if (ct == typeof(GameObject)) return g;
				if (ct == typeof(Transform)) return g.transform;
				Component c = g.AddComponent(ct);
				Fill(c, depth + 1);
				return c;
			}
		}
	}

	// Instantiate: copies the hierarchy, components and their serialized fields; references to objects
	// inside the copied hierarchy point to the copies.
	internal static class Cloner
	{
		const BindingFlags Own = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static GameObject Clone(GameObject src)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = Copy(src, null, map, pairs);
			root.transform.lp = src.transform.position;
			root.transform.lr = src.transform.rotation;
			root.name = src.name + "(Clone)";
			foreach (KeyValuePair<Component, Component> p in pairs) CopyFields(p.Key, p.Value, map);
			root.template = false;
			Engine.roots.Add(root);
			Engine.Refresh(root);
			return root;
		}

		static GameObject Copy(GameObject s, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject g = new GameObject(s.name, true);
			if (parent != null) { g.transform.par = parent; parent.kids.Add(g.transform); g.template = false; }
			g.activeSelf = s.activeSelf;
			g.hideFlags = s.hideFlags;
			Transform st = s.transform, t = g.transform;
			t.lp = st.lp; t.lr = st.lr; t.ls = st.ls;
			map[s] = g;
			map[st] = t;
			foreach (Component c in s.comps)
			{
				if (c is Transform) continue;
				Component n = g.Attach(c.GetType());
				map[c] = n;
				pairs.Add(new KeyValuePair<Component, Component>(c, n));
			}
			foreach (Transform k in st.kids) Copy(k.go, t, map, pairs);
			return g;
		}

		static void CopyFields(Component a, Component b, Dictionary<Object, Object> map)
		{
			Assembly engine = typeof(Object).Assembly;
			((Object)b).hideFlags = a.hideFlags;
			for (Type x = a.GetType(); x != typeof(Component); x = x.BaseType)
			{
				if (x == typeof(MonoBehaviour)) continue;
				if (x == typeof(Behaviour)) { ((Behaviour)b).en = ((Behaviour)a).en; continue; }
				foreach (FieldInfo f in x.GetFields(Own))
				{
					if (x.Assembly == engine) { if (!f.IsInitOnly) f.SetValue(b, Value(f.GetValue(a), map, 9)); }
					else if (Tables.Serialized(f) && SerializableType(f.FieldType)) f.SetValue(b, Value(f.GetValue(a), map, 0));
				}
			}
		}

		static bool SerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && SerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
			if (t.IsValueType && t.Assembly == typeof(Object).Assembly) return true;
			return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
		}

		static object Value(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null) return null;
			Object o = v as Object;
			if (o != null) { Object m; return map.TryGetValue(o, out m) ? m : o; }
			Type t = v.GetType();
			if (t.IsValueType || t == typeof(string) || depth > 8) return v;
			Array a = v as Array;
			if (a != null)
			{
				Array c = (Array)a.Clone();
				for (int i = 0; i < c.Length; i++) c.SetValue(Value(a.GetValue(i), map, depth + 1), i);
				return c;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList l = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) l.Add(Value(e, map, depth + 1));
				return l;
			}
			if (!SerializableType(t) || t.Assembly == typeof(Object).Assembly) return v;
			object n = Tables.New(t);
			for (Type x = t; x != null && x != typeof(object); x = x.BaseType)
				foreach (FieldInfo f in x.GetFields(Own))
					if (Tables.Serialized(f)) f.SetValue(n, Value(f.GetValue(v), map, depth + 1));
			return n;
		}
	}
}
