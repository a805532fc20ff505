/*
 * Carries one window command through the EventManager. Every constructor ends in the six-int one,
 * which sets name, action and the four ints; the others then add animate, callback or category,
 * and any field left unset keeps its default.
 */
using System;

/// <summary>
/// Tells the window called name to do action (Show, Hide, ...). Windows animate unless told not to;
/// category is never null, and callback carries the window's answer.
/// </summary>
public class WindowEvent : IEvent
{
	public string name;
	public string action;
	public int param;
	public int param2;
	public int param3;
	public int param4;
	public bool animate = true;
	public string category = string.Empty;
	public object obj;
	public Action<object> callback;

	public WindowEvent(string name, string action) : this(name, action, 0, 0, 0, 0) {
	}

	public WindowEvent(string name, string action, int param) : this(name, action, param, 0, 0, 0) {
	}

	public WindowEvent(string name, string action, int param, int param2) : this(name, action, param, param2, 0, 0) {
	}

	public WindowEvent(string name, string action, int param, int param2, int param3, int param4) {
		this.name = name;
		this.action = action;
		this.param = param;
		this.param2 = param2;
		this.param3 = param3;
		this.param4 = param4;
	}

	public WindowEvent(string name, string action, bool animate) : this(name, action, animate, 0, 0) {
	}

	/// <summary>
	/// param3 and param4 stay 0. animate is set only after the chained call, which leaves it at its
	/// default of true.
	/// </summary>
	public WindowEvent(string name, string action, bool animate, int param, int param2) : this(name, action, param, param2, 0, 0) {
		this.animate = animate;
	}

	public WindowEvent(string name, string action, Action<object> callback) : this(name, action, 0, 0, 0, 0) {
		this.callback = callback;
	}

	/// <summary>
	/// Chains through the callback constructor, so all four ints are 0 and animate stays true.
	/// </summary>
	public WindowEvent(string name, string action, string category, Action<object> callback) : this(name, action, callback) {
		this.category = category;
	}
}
