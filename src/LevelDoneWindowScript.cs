using UnityEngine;

/// <summary>
/// Window of a won level: shows its score and stars, keeps the best result, counts it for the
/// daily challenge and sends it to the server, then leads back to the map or on to the next level.
/// </summary>
public class LevelDoneWindowScript : SafeEventListener {

	/// <summary>
	/// The board's result, passed as the obj of the "Show" event.
	/// </summary>
	public class LevelDoneInfo {
		public int levelId;
		public int score;
		public int percent;
		public int stars;
	}

	public tk2dTextMesh titleText;
	public tk2dTextMesh levelText;
	public tk2dTextMesh scoreText;
	public BigWindowStar[] stars = new BigWindowStar[0];
	public tk2dTextMesh continueText;
	public tk2dTextMesh nextText;

	private int levelId;

	void Awake() {
		titleText.Text = T._("Level Complete!");
		continueText.Text = T._("Continue");
		nextText.Text = T._("Next Level");

		EventManager.Instance.AddListener(this, "WindowEvent");
	}

	protected override void HandleEvent(IEvent e) {
		WindowEvent evt = (WindowEvent) e;
		if (evt.name.Equals(name) && evt.action.Equals("Show")) {
			LevelDoneInfo info = (LevelDoneInfo) evt.obj;
			levelId = info.levelId;
			saveResult(info);

			levelText.Text = GameUtils.GetLevelName(levelId);
			scoreText.Text = Utils.FormatNumber(info.score);
			for (int i = 0; i < stars.Length; i++) {
				stars[i].SetState(i < info.stars);
			}
			GUIUtils.HideBoardUI();
		}
	}

	/// <summary>
	/// Measured against the best result so far: the first win beats a new level and only stars
	/// above the best are new ones; the score always counts.
	/// </summary>
	protected void saveResult(LevelDoneInfo info) {
		LevelData ld = GameManager.Instance.GetLevel(info.levelId);
		if (ld.stars < Constants.MIN_STARS_CLEARED) {
			GameManager.Instance.Challenge.NewLevelBeaten();
		}
		if (info.stars > ld.stars) {
			GameManager.Instance.Challenge.StarsEarned(info.stars - ld.stars);
		}
		GameManager.Instance.Challenge.ScoreEarned(info.score);

		ld.stars = Mathf.Max(ld.stars, info.stars);
		ld.score = Mathf.Max(ld.score, info.score);
		GameManager.Instance.UpdateLevel(ld);

		// The server keeps the best too, so a later sync does not undo the level.
		ActionData action = new ActionData();
		action.action = Constants.ACTION_LEVEL_DONE;
		action.intParam1 = info.levelId;
		action.intParam2 = info.score;
		action.intParam3 = info.stars;
		ConnectionManager.Instance.QueueAction(action);

		// The new stars may open the next section.
		GameManager.Instance.CheckSectionUnlock();
		EventManager.Instance.QueueEvent(new ValueUpdateEvent(ValueUpdateEvent.MAP));
	}

	public void Continue() {
		EventManager.Instance.QueueEvent(new WindowEvent("LevelDone", "Hide"));
		GameUtils.GameActive = false;
		GUIUtils.ReturnToMap();
		AudioMgr.Instance.PlayMenu();
		GUIUtils.LevelWonPopups(levelId);
	}

	/// <summary>
	/// Opens the next level's selection over the map; without a next level, or when its section
	/// is still locked, it is the same as Continue. Level ids grow in map order.
	/// </summary>
	public void Next() {
		Continue();
		Constants.Level next = GameUtils.GetNextLevel(levelId);
		if (next != null && next.id <= GameManager.Instance.GetHighestUnlockedLevelId()) {
			GUIUtils.ShowSelectLevel(next.id, true, false, false);
		}
	}
}
