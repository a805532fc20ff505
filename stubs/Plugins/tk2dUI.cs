// Stand-in for 2D Toolkit: the UI classes (tk2dUIItem and its click, toggle, scroll area, scrollbar,
// text input, progress bar, tween item, tk2dUITime). They hold their values; nothing is drawn.
using System;
using UnityEngine;

public class tk2dUIBaseItemControl : MonoBehaviour
{
	public tk2dUIItem uiItem;
}

public class tk2dUIItem : MonoBehaviour
{
	[HideInInspector] public GameObject sendMessageTarget; // stays null unless set (no blank target)
	public string SendMessageOnClickMethodName = "";
#pragma warning disable 67 // no pointer hovers here, so OnOver/OnOut never fire
	public event Action OnDown, OnUp, OnClick, OnRelease, OnOver, OnOut;
#pragma warning restore 67
	bool isPressed;

	// A press and release on the item: down, up, click, release, then the click message to the target
	// (with the item as argument when the receiver takes one). A disabled or inactive item, or one
	// already being clicked, does nothing.
	public void SimulateClick()
	{
		if (isPressed || !enabled) return;
		for (Transform t = transform; t != null; t = t.parent) if (!t.gameObject.active) return;
		isPressed = true;
		try
		{
			if (OnDown != null) OnDown();
			if (OnUp != null) OnUp();
			if (OnClick != null) OnClick();
			if (OnRelease != null) OnRelease();
			if (sendMessageTarget && !string.IsNullOrEmpty(SendMessageOnClickMethodName))
				sendMessageTarget.SendMessage(SendMessageOnClickMethodName, this);
		}
		finally { isPressed = false; }
	}
}

// Flips on a click of its uiItem.
public class tk2dUIToggleControl : tk2dUIBaseItemControl
{
	public bool isOn;
	public event Action<tk2dUIToggleControl> OnToggle;

	public bool IsOn
	{
		get { return isOn; }
		set { if (isOn == value) return; isOn = value; if (OnToggle != null) OnToggle(this); }
	}
	void OnEnable() { if (uiItem) uiItem.OnClick += Toggle; }
	void OnDisable() { if (uiItem) uiItem.OnClick -= Toggle; }
	void Toggle() { IsOn = !IsOn; }
}

public class tk2dUIScrollableArea : MonoBehaviour
{
	public GameObject contentContainer;
	public float ContentLength, VisibleAreaLength;
	[SerializeField] float value;

	// Scroll position, 0 to 1.
	public float Value { get { return value; } set { this.value = Mathf.Clamp01(value); } }
	public void SetScrollPercentWithoutEvent(float percent) { Value = percent; }
}

public class tk2dUIScrollbar : MonoBehaviour
{
	public float Value;
}

public class tk2dUITextInput : MonoBehaviour
{
	public string Text = "";
	public string emptyDisplayText = "";
	public void SetFocus(bool focus) { }
}

public class tk2dUIProgressBar : MonoBehaviour
{
	public float Value;
}

public class tk2dUITweenItem : tk2dUIBaseItemControl { }

public static class tk2dUITime
{
	public static float deltaTime { get { return Time.deltaTime; } }
}
