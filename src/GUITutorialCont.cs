/// <summary>
/// Hook for tutorials on the windows outside the board: the select-level window and the powerup shop
/// report their openings and button clicks here. No window tutorial is defined (the level tutorials
/// run on the board through LevelTutorials), so these reports change nothing.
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

	public void OnWindowOpen(string windowName, int param) {}

	public void OnButtonClick(string id, int param = 0) {}
}
