using UnityEngine;

/// <summary>
/// The bar shown in place of the powerups list while a powerup is aimed ("PowerupBar" Show with its
/// id): the board puts a hex selection on the board, the player drags it and lets go to use the
/// powerup there, or cancels. The powerup is spent unless the board gives it free; then the list
/// comes back.
/// </summary>
public class PowerupBarScript : SidePanelCustomScript {

	public GameObject mainCont;
	public tk2dTextMesh titleText;

	protected int powerupId;
	// The pointer went down while the bar was shown; letting go uses the powerup.
	protected bool pressed;

	protected override void onShow(bool animate) {
		Utils.ObjectActive(mainCont, true);
	}

	protected override void onHide(bool animate) {
		Utils.ObjectActive(mainCont, false);
	}

	protected override void onHandleEvent(IEvent e) {
		WindowEvent evt = e as WindowEvent;
		if (evt != null && evt.name.Equals(name) && evt.action.Equals("Show")) {
			powerupId = evt.param;
			pressed = false;
			titleText.Text = GameUtils.GetPowerupName(powerupId);
			EventManager.Instance.TriggerEvent(new BoardEvent("SelectPowerup", powerupId));
		}
	}

	void Update() {
		if (!isShown) {
			return;
		}
		if (Input.touches.Length > 0 || Input.GetMouseButton(0)) {
			pressed = true;
		} else if (pressed) {
			use();
		}
	}

	protected void use() {
		EventManager.Instance.TriggerEvent(new BoardEvent("AddPowerup", powerupId));
		EventManager.Instance.TriggerEvent(new BoardEvent("PowerupUsed", powerupId, delegate(bool free) {
			if (!free) {
				spend();
			}
		}));
		close();
	}

	protected void spend() {
		ActionData data = new ActionData();
		data.action = Constants.ACTION_POWERUP_USED;
		data.intParam1 = powerupId;
		ConnectionManager.Instance.QueueAction(data);

		GameManager.Instance.Stats.PowerupsUsed++;
		PowerupData powerup = GameManager.Instance.GetPowerup(powerupId);
		powerup.amount--;
		GameManager.Instance.UpdatePowerup(powerup);
		EventManager.Instance.QueueEvent(new ValueUpdateEvent(ValueUpdateEvent.POWERUPS));
	}

	/// <summary>
	/// The cancel button's click: the board drops the selection.
	/// </summary>
	public void Cancel() {
		EventManager.Instance.TriggerEvent(new BoardEvent("CancelPowerupSelection"));
		close();
	}

	protected void close() {
		Hide();
		EventManager.Instance.QueueEvent(new WindowEvent("PowerupsListBar", "Show"));
	}
}
