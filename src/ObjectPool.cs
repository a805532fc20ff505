using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reuses instances of Resources prefabs. A reclaimed object is deactivated and parked under a child
/// named after its path, so destroying its old parent does not take it along; reused objects keep
/// the components they had.
/// </summary>
public class ObjectPool : MonoBehaviour {
	private static ObjectPool instance;
	public static ObjectPool Instance {
		get {
			if (instance == null) {
				GameObject go = new GameObject("ObjectPool");
				instance = go.AddComponent<ObjectPool>();
				DontDestroyOnLoad(go);
			}
			return instance;
		}
	}

	/// <summary>
	/// Pre-instantiating runs only while this is set (the board sets it during free play).
	/// </summary>
	public bool PreinitEnabled { get; set; }

	private Dictionary<string, List<GameObject>> free = new Dictionary<string, List<GameObject>>();
	private Dictionary<GameObject, string> paths = new Dictionary<GameObject, string>();
	private Dictionary<string, int> preinitCounts = new Dictionary<string, int>();
	private Dictionary<string, Transform> conts = new Dictionary<string, Transform>();

	public GameObject GetObject(string resourcePath) {
		List<GameObject> list = freeList(resourcePath);
		while (list.Count > 0) {
			GameObject pooled = list[list.Count - 1];
			list.RemoveAt(list.Count - 1);
			// A pooled object destroyed elsewhere is dropped.
			if (pooled != null) {
				pooled.transform.parent = null;
				Utils.ObjectActive(pooled, true);
				return pooled;
			}
			paths.Remove(pooled);
		}
		return create(resourcePath);
	}

	GameObject create(string path) {
		GameObject go = Instantiate(Resources.Load(path)) as GameObject;
		if (go != null) {
			paths[go] = path;
		}
		return go;
	}

	/// <summary>
	/// An object that did not come from the pool is destroyed; a pooled one is parked for reuse.
	/// </summary>
	public void Reclaim(GameObject go) {
		if (go == null) {
			return;
		}
		string path;
		if (!paths.TryGetValue(go, out path)) {
			Destroy(go);
			return;
		}
		List<GameObject> list = freeList(path);
		if (list.Contains(go)) {
			return;
		}
		Utils.ObjectActive(go, false);
		go.transform.parent = container(path);
		list.Add(go);
	}

	/// <summary>
	/// Asks for count spare instances of path, made one per frame while PreinitEnabled.
	/// </summary>
	public void PreinitItem(string path, int count) {
		int old;
		preinitCounts.TryGetValue(path, out old);
		preinitCounts[path] = Mathf.Max(old, count);
	}

	void Update() {
		if (!PreinitEnabled) {
			return;
		}
		foreach (KeyValuePair<string, int> item in preinitCounts) {
			if (freeList(item.Key).Count < item.Value) {
				Reclaim(create(item.Key));
				return;
			}
		}
	}

	List<GameObject> freeList(string path) {
		List<GameObject> list;
		if (!free.TryGetValue(path, out list)) {
			list = new List<GameObject>();
			free[path] = list;
		}
		return list;
	}

	Transform container(string path) {
		Transform cont;
		if (!conts.TryGetValue(path, out cont)) {
			GameObject go = new GameObject(path);
			go.transform.parent = transform;
			cont = go.transform;
			conts[path] = cont;
		}
		return cont;
	}
}
