/// <summary>
/// Base of the scripts that listen to the EventManager. They register themselves; on destroy they
/// are unregistered from every event, and then safeDestroyInner runs.
/// </summary>
public class SafeEventListener : SafeDestroyScript, IEventListener
{
	protected virtual void HandleEvent(IEvent e) {
	}

	void IEventListener.HandleEvent(IEvent e) {
		HandleEvent(e);
	}

	protected override void safeDestroy() {
		// No EventManager is created just to unregister, e.g. when everything is torn down.
		if (EventManager.Exists()) {
			EventManager.Instance.RemoveAllListeners(this);
		}
		safeDestroyInner();
	}

	protected virtual void safeDestroyInner() {
	}
}
