/// <summary>
/// The server connection state; GET_STATE asks the ConnectionManager to announce it again.
/// </summary>
public class ConnectionStateEvent : IEvent
{
	public const int STATE_CONNECTING = 1;
	public const int STATE_CONNECTED = 2;
	public const int GET_STATE = 3;

	public int type;

	public ConnectionStateEvent(int type) {
		this.type = type;
	}
}
