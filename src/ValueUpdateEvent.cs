/// <summary>
/// Game data of the given type changed, so the views showing it refresh.
/// </summary>
public class ValueUpdateEvent : IEvent
{
	public const string ALL = "ALL";
	public const string MAP = "MAP";
	public const string COINS = "COINS";
	public const string LIVES = "LIVES";
	public const string POWERUPS = "POWERUPS";
	public const string VIRTUAL_POWERUPS = "VIRTUAL_POWERUPS";
	public const string MESSAGES = "MESSAGES";
	public const string CHALLENGE = "CHALLENGE";
	public const string EMAIL = "EMAIL";
	public const string GPS = "GPS";
	public const string FACEBOOK = "FACEBOOK";

	public string type;
	public int param;
	public int param2;

	public ValueUpdateEvent(string type) : this(type, true, 0, 0) {
	}

	public ValueUpdateEvent(string type, bool animate) : this(type, animate, 0, 0) {
	}

	/// <summary>
	/// The bool is accepted for the callers' sake; no view reads it.
	/// </summary>
	public ValueUpdateEvent(string type, bool animate, int param, int param2) {
		this.type = type;
		this.param = param;
		this.param2 = param2;
	}
}
