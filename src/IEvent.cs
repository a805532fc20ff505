/// <summary>
/// Marker of everything sent through the EventManager; listeners register under the event's class name.
/// </summary>
public interface IEvent
{
}
