/// <summary>
/// Receives the events it was registered for with EventManager.AddListener.
/// </summary>
public interface IEventListener
{
	void HandleEvent(IEvent e);
}
