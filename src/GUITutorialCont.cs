using UnityEngine;

/// <summary>
/// The tutorials on the windows outside the board. A booster is taught on the level its tutorialId
/// names: until that level is won, its select-level window shows the booster as one owned (a
/// VIRTUAL_POWERUPS update) when the player has none, and if it is selected when Play is clicked
/// the player is given it just before Play spends it.
/// </summary>
public class GUITutorialCont {
	private static GUITutorialCont instance;
	public static GUITutorialCont Instance {
		get {
			if (instance == null) {
				instance = new GUITutorialCont();
			}
			return instance;
		}
	}

	private int freeBooster;

	public void OnWindowOpen(string windowName, int param) {
		if (!windowName.Equals("SelectLevel")) {
			return;
		}
		freeBooster = 0;
		foreach (SelectLevelBooster booster in boosters()) {
			if (GameUtils.GetPowerup(booster.BoosterId).tutorialId == param && booster.Amount == 0 && !GameManager.Instance.IsLevelCompleted(param)) {
				freeBooster = booster.BoosterId;
				EventManager.Instance.QueueEvent(new ValueUpdateEvent(ValueUpdateEvent.VIRTUAL_POWERUPS, false, freeBooster, 1));
			}
		}
	}

	public void OnButtonClick(string id, int param = 0) {
		if (!id.Equals("SelectLevelPlay") || freeBooster == 0) {
			return;
		}
		foreach (SelectLevelBooster booster in boosters()) {
			if (booster.BoosterId == freeBooster && booster.IsSelected) {
				GameManager.Instance.InitInitialPowerup(freeBooster);
			}
		}
		freeBooster = 0;
	}

	private SelectLevelBooster[] boosters() {
		return GameObject.Find("SelectLevel").GetComponent<SelectLevelWindow>().boosters;
	}
}
