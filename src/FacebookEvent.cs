/// <summary>
/// Asks the Facebook side to log in (REGISTER) or out (LOG_OUT).
/// </summary>
public class FacebookEvent : IEvent
{
	public const int REGISTER = 1;
	public const int LOG_OUT = 2;

	public int type;

	public FacebookEvent(int type) {
		this.type = type;
	}
}
