using System;

/// <summary>
/// A command for the GameBoard; callback answers queries such as "CanAddPowerup".
/// </summary>
public class BoardEvent : IEvent
{
	public string action;
	public int param;
	public Action<bool> callback;

	public BoardEvent(string action) : this(action, 0, null) {
	}

	public BoardEvent(string action, int param) : this(action, param, null) {
	}

	public BoardEvent(string action, int param, Action<bool> callback) {
		this.action = action;
		this.param = param;
		this.callback = callback;
	}
}
