using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The event bus. Listeners register per event class name. TriggerEvent delivers at once; QueueEvent
/// delivers in order from its next Update. Delivery goes over a copy of the listener list, so
/// handlers may add or remove listeners and queue events; removed and destroyed listeners are skipped.
/// </summary>
public class EventManager : MonoBehaviour
{
	private Dictionary<string, List<IEventListener>> listeners = new Dictionary<string, List<IEventListener>>();
	private List<IEvent> queue = new List<IEvent>();

	private static EventManager _instance;

	public static EventManager Instance {
		get {
			// Created on first use and kept across scene loads, as listeners live in every scene.
			if (_instance == null) {
				GameObject go = new GameObject("EventManager");
				_instance = go.AddComponent<EventManager>();
				GameObject.DontDestroyOnLoad(go);
			}
			return _instance;
		}
	}

	public static bool Exists() {
		return _instance != null;
	}

	public void AddListener(IEventListener listener, string eventName) {
		List<IEventListener> list;
		if (!listeners.TryGetValue(eventName, out list)) {
			list = new List<IEventListener>();
			listeners[eventName] = list;
		}
		if (!list.Contains(listener)) {
			list.Add(listener);
		}
	}

	public void RemoveAllListeners(IEventListener listener) {
		foreach (List<IEventListener> list in listeners.Values) {
			list.Remove(listener);
		}
	}

	public void QueueEvent(IEvent e) {
		queue.Add(e);
	}

	public void TriggerEvent(IEvent e) {
		List<IEventListener> list;
		if (!listeners.TryGetValue(e.GetType().Name, out list)) {
			return;
		}
		foreach (IEventListener listener in list.ToArray()) {
			if (listener is Object && (Object) listener == null) {
				list.Remove(listener);
			} else if (list.Contains(listener)) {
				listener.HandleEvent(e);
			}
		}
	}

	private void Update() {
		// Only the events queued before this Update; those the handlers queue wait for the next frame.
		for (int n = queue.Count; n > 0; n--) {
			IEvent e = queue[0];
			queue.RemoveAt(0);
			TriggerEvent(e);
		}
	}
}
