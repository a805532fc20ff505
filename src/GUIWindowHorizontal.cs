using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Slides the window on its GameObject in from the right on "Show" and out to the left on "Hide",
/// and keeps the set of open windows that the board and the bars read through WINDOWS_OPEN.
/// </summary>
public class GUIWindowHorizontal : SafeEventListener {
	/// <summary>
	/// Each window counts once however often it is shown; null stands for a window without this
	/// component (the transition screen).
	/// </summary>
	private static HashSet<GUIWindowHorizontal> openWindows = new HashSet<GUIWindowHorizontal>();

	public static int WINDOWS_OPEN {
		get { return openWindows.Count; }
	}

	public static void ClearWindowsOpen() {
		openWindows.Clear();
	}

	public static void OnWindowOpen(GUIWindowHorizontal w) {
		openWindows.Add(w);
	}

	public static void OnWindowClose(GUIWindowHorizontal w) {
		openWindows.Remove(w);
	}

	private float ANIM_TIME = 0.4f;

	private bool isShown;
	/// <summary>
	/// The callback of the last Show, run once when the window is hidden.
	/// </summary>
	private Action<object> closeCallback;
	private float fromX;
	private float toX;
	private float animTimeLeft;

	void Awake() {
		setX(hiddenX(true));
		EventManager.Instance.AddListener(this, "WindowEvent");
	}

	protected override void HandleEvent(IEvent e) {
		WindowEvent we = e as WindowEvent;
		if (we == null || !we.name.Equals(name)) {
			return;
		}
		if (we.action.Equals("Show")) {
			if (we.callback != null) {
				closeCallback = we.callback;
			}
			if (!isShown) {
				isShown = true;
				slide(hiddenX(true), GUIManager.Instance.VirtualWidth / 2, we.animate);
				OnWindowOpen(this);
			}
		}
		else if (we.action.Equals("Hide") && isShown) {
			isShown = false;
			slide(transform.localPosition.x, hiddenX(false), we.animate);
			OnWindowClose(this);
			Action<object> callback = closeCallback;
			closeCallback = null;
			if (callback != null) {
				callback(null);
			}
		}
	}

	/// <summary>
	/// A close button's click: hides the window.
	/// </summary>
	public void CloseWindow() {
		EventManager.Instance.QueueEvent(new WindowEvent(name, "Hide"));
	}

	/// <summary>
	/// Off screen by one screen width to the right of the centre, or to the left.
	/// </summary>
	float hiddenX(bool right) {
		float w = GUIManager.Instance.VirtualWidth;
		return right ? w * 1.5f : -w / 2;
	}

	void slide(float from, float to, bool animate) {
		fromX = from;
		toX = to;
		animTimeLeft = animate ? ANIM_TIME : 0;
		setX(animate ? from : to);
	}

	void setX(float x) {
		Vector3 pos = transform.localPosition;
		transform.localPosition = new Vector3(x, pos.y, pos.z);
	}

	void Update() {
		if (animTimeLeft > 0) {
			animTimeLeft = Mathf.Max(0, animTimeLeft - Time.deltaTime);
			// Ease out: fast at first, settling at the end.
			float t = 1 - animTimeLeft / ANIM_TIME;
			setX(Mathf.Lerp(fromX, toX, 1 - (1 - t) * (1 - t)));
		}
	}

	protected override void safeDestroyInner() {
		openWindows.Remove(this);
	}
}
