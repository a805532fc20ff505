// Stand-in for Google Play Games sign-in, achievements and leaderboards: log-in and log-out print and
// change the state, then queue ValueUpdateEvent GPS; the rest prints.
using UnityEngine;

public class GPSMgr {
	private static GPSMgr instance;
	public static GPSMgr Instance {
		get {
			if (instance == null) {
				instance = new GPSMgr();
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
		Debug.Log(value ? "google play games: signed in" : "google play games: signed out");
		EventManager.Instance.QueueEvent(new ValueUpdateEvent(ValueUpdateEvent.GPS));
	}

	public void UnlockAchievement(string id) {
		Debug.Log("google play games: achievement " + id);
	}

	public void ShowAchievements() {
		Debug.Log("google play games: achievements shown");
	}

	public void ShowLeaderboards() {
		Debug.Log("google play games: leaderboards shown");
	}
}
