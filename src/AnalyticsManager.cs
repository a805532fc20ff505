/*
 * Turns game events into analytics actions for the server. Each public method picks an event name,
 * one number for intParam1 and any named details, and passes them to one of two send overloads.
 * The params overload pairs up alternating names and values into a dictionary. The dictionary
 * overload writes each pair as a JSON member and queues the finished action on ConnectionManager.
 * The manager keeps no state besides its lazily created instance, so its methods may be called in
 * any order.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Records analytics events on the server: each one is queued as an ACTION_ANALYTICS_EVENT action with
/// the event name in stringParam1, its details as a JSON object in stringParam2 and, for the
/// one-number events, the number in intParam1.
/// </summary>
public class AnalyticsManager {
	/// <summary>
	/// Created by the first read of Instance and kept for the rest of the run.
	/// </summary>
	private static AnalyticsManager instance;
	public static AnalyticsManager Instance {
		get {
			if (instance == null) {
				instance = new AnalyticsManager();
			}
			return instance;
		}
	}

	/// <summary>
	/// Only makes sure the manager exists.
	/// </summary>
	public void Nop() {}

	/// <summary>
	/// keyValues alternates names and values, e.g. "levelId", 101, "referrer", "map".
	/// </summary>
	void send(string name, int param, params object[] keyValues) {
		Dictionary<string, object> details = new Dictionary<string, object>();
		// Reading in steps of two with i + 1 < Length drops a trailing name that has no value:
		// "a", 1, "b" gives only a = 1.
		for (int i = 0; i + 1 < keyValues.Length; i += 2) {
			// A repeated name keeps its last value, and a name slot that is not a string makes the
			// cast throw InvalidCastException.
			details[(string)keyValues[i]] = keyValues[i + 1];
		}
		send(name, param, details);
	}

	void send(string name, int param, Dictionary<string, object> details) {
		// Each member is written as the serialized key, a colon and the serialized value, in the
		// dictionary's enumeration order.
		List<string> fields = new List<string>();
		foreach (KeyValuePair<string, object> item in details) {
			fields.Add(Json.Serialize(item.Key) + ":" + Json.Serialize(item.Value));
		}
		ActionData action = new ActionData();
		action.action = Constants.ACTION_ANALYTICS_EVENT;
		action.stringParam1 = name;
		// With no details the field is an empty string rather than "{}", as for SendEvent("X").
		action.stringParam2 = fields.Count > 0 ? "{" + string.Join(",", fields) + "}" : string.Empty;
		action.intParam1 = param;
		ConnectionManager.Instance.QueueAction(action);
	}

	/// <summary>
	/// The number is 0 and there are no details.
	/// </summary>
	public void SendEvent(string name) {
		send(name, 0);
	}

	public void SendEventParameter(string name, int param) {
		send(name, param);
	}

	public void CoinsSpent(string what, int amount) {
		send("CoinsSpent", amount, "what", what);
	}

	public void IAPBought(int itemId, string referrer, int levelId, bool firstPurchase, int coins = 0) {
		send("IAPBought", itemId, "referrer", referrer, "levelId", levelId, "firstPurchase", firstPurchase, "coins", coins);
	}

	public void LevelStarted(int levelId, float loadingTime) {
		send("LevelStarted", levelId, "loadingTime", loadingTime);
	}

	public void LevelDone(Dictionary<string, string> details) {
		// The string values are copied into an object dictionary, so each one is written as a JSON
		// string.
		send("LevelDone", 0, details.ToDictionary(item => item.Key, item => (object)item.Value));
	}

	public void LevelFailed(Dictionary<string, string> details) {
		send("LevelFailed", 0, details.ToDictionary(item => item.Key, item => (object)item.Value));
	}

	public void PowerupUsed(int powerupId, int levelId) {
		send("PowerupUsed", powerupId, "levelId", levelId);
	}

	public void PowerupBought(string nameInternal, int levelId) {
		// Here the number is the level id and the powerup goes into the details, the reverse of
		// PowerupUsed.
		send("PowerupBought", levelId, "powerup", nameInternal);
	}

	public void RateDialogYes(string action, string referrer, int showRateFromLevel, int showRateLevelsWonSession) {
		send("RateDialogYes", 0, "action", action, "referrer", referrer, "showRateFromLevel", showRateFromLevel, "showRateLevelsWonSession", showRateLevelsWonSession);
	}

	public void RateDialogNo(string action, string referrer, int showRateFromLevel, int showRateLevelsWonSession) {
		send("RateDialogNo", 0, "action", action, "referrer", referrer, "showRateFromLevel", showRateFromLevel, "showRateLevelsWonSession", showRateLevelsWonSession);
	}

	public void SectionUnlocked(string how) {
		send("SectionUnlocked", 0, "how", how);
	}

	public void SendMessage(string type, int selected, int userIds, int fbUids) {
		// The count of selected recipients is the number; the two id counts go into the details.
		send("SendMessage", selected, "type", type, "userIds", userIds, "fbUids", fbUids);
	}

	public void WheelShown(string referrer) {
		send("WheelShown", 0, "referrer", referrer);
	}

	public void WheelSpin(string referrer) {
		send("WheelSpin", 0, "referrer", referrer);
	}

	public void ChallengeDone(int hoursLeft) {
		// The hours are the only data, so stringParam2 stays empty.
		send("ChallengeDone", hoursLeft);
	}
}
