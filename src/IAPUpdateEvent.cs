/// <summary>
/// From the store: its item list changed (STATE_CHANGED) or the item id was bought (ITEM_BOUGHT).
/// </summary>
public class IAPUpdateEvent : IEvent
{
	public const int STATE_CHANGED = 1;
	public const int ITEM_BOUGHT = 2;

	public int type;
	public int id;

	public IAPUpdateEvent(int type, int id) {
		this.type = type;
		this.id = id;
	}
}
