/*
 * Goals window: an "Init" window event for this object's name stores its param as a level id and
 * has VictoryConditionsScript build that level's goals.
 */
using UnityEngine;

public class VictoryConditionsWindowScript : SafeEventListener {

	public tk2dTextMesh titleText;
	public VictoryConditionsScript victoryConditions;

	private int levelId;

	void Awake() {
		titleText.Text = T._("Goals");

		//Listener
		EventManager.Instance.AddListener(this, "WindowEvent");
	}

	protected override void HandleEvent(IEvent e) {

		// The cast assumes only WindowEvents arrive, the one type subscribed in Awake.
		WindowEvent evt = (WindowEvent)e;

		if(evt.name.Equals(name)) {
			if(evt.action.Equals("Init")) {
				levelId = evt.param;
				updateContent();
			}
		}
	}

	public void updateContent() {
		Constants.Level level = GameUtils.GetLevel(levelId);
		victoryConditions.Init(level);
	}
}
