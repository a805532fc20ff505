// Stand-in for Amazon GameCircle sign-in, achievements and leaderboards: log-in and log-out print and
// change the state, then queue ValueUpdateEvent GPS; the rest prints.
using UnityEngine;

public class GameCircleMgr {
	private static GameCircleMgr instance;
	public static GameCircleMgr Instance {
		get {
			if (instance == null) {
				instance = new GameCircleMgr();
			}
			return instance;
		}
	}

	private bool loggedIn;

	public bool IsLoggedIn() {
		return loggedIn;
	}

	public void LogIn() {
		setLoggedIn(true);
	}

	public void LogOut() {
		setLoggedIn(false);
	}

	void setLoggedIn(bool value) {
		loggedIn = value;
		Debug.Log(value ? "gamecircle: signed in" : "google play games: signed out");
		EventManager.Instance.QueueEvent(new ValueUpdateEvent(ValueUpdateEvent.GPS));
	}

	public void UnlockAchievement(string id) {
		Debug.Log("gamecircle: achievement " + id);
	}

	public void ShowAchievements() {
		Debug.Log("gamecircle: achievements shown");
	}

	public void ShowLeaderboards() {
		Debug.Log("gamecircle: leaderboards shown");
	}
}
