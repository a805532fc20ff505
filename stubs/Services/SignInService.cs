// Stand-in for a game-service sign-in (Google Play Games, Amazon GameCircle), achievements and
// leaderboards: log-in and log-out print and change the state, then queue ValueUpdateEvent GPS; the
// rest prints. Each service is a subclass named after it.
using UnityEngine;

public class SignInService {
	private readonly string service;

	protected SignInService(string service) {
		this.service = service;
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
		Debug.Log(value ? service + ": signed in" : service + ": signed out");
		EventManager.Instance.QueueEvent(new ValueUpdateEvent(ValueUpdateEvent.GPS));
	}

	public void UnlockAchievement(string id) {
		Debug.Log(service + ": achievement " + id);
	}

	public void ShowAchievements() {
		Debug.Log(service + ": achievements shown");
	}

	public void ShowLeaderboards() {
		Debug.Log(service + ": leaderboards shown");
	}
}
