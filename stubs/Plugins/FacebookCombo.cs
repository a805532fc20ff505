// Stand-in for the Prime31 Facebook plug-in (Prime31.FacebookCombo). No network: a log-in succeeds only
// with the profile the host (from its seed file) or a test gave through SetProfile; without one it is
// refused. As the plug-in keeps its session, the logged-in profile's id is kept in PlayerPrefs until
// log-out, so a new run is still logged in. Calls are printed; app requests are printed, not sent.
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public static class FacebookCombo
	{
		static Dictionary<string, object> profile;
		static List<object> invitable = new List<object>();
		const string SESSION = "facebookSession";
		static bool loggedIn { get { return profile != null && PlayerPrefs.GetString(SESSION, "") == (string)profile["id"]; } }

		public static void init() { Debug.Log("Facebook: init"); }

		// The profile a log-in gets, with the names of the friends it may invite; a null id clears it.
		public static void SetProfile(string id, string firstName, string lastName, string email, IEnumerable<string> invitableNames = null)
		{
			profile = id == null ? null : new Dictionary<string, object> { { "id", id }, { "first_name", firstName },
				{ "last_name", lastName }, { "name", firstName + " " + lastName }, { "email", email } };
			invitable = new List<object>();
			foreach (string n in invitableNames ?? new string[0])
				invitable.Add(new Dictionary<string, object> { { "id", "invite" + (invitable.Count + 1) }, { "name", n } });
		}

		// Answers whether a session is open afterwards.
		public static bool login()
		{
			if (profile != null) PlayerPrefs.SetString(SESSION, (string)profile["id"]);
			Debug.Log(loggedIn ? "Facebook: logged in as " + profile["name"] : "Facebook: log-in refused");
			return loggedIn;
		}

		public static void logout() { PlayerPrefs.SetString(SESSION, ""); Debug.Log("Facebook: logged out"); }
		public static bool isSessionValid() { return loggedIn; }
		public static string getAccessToken() { return loggedIn ? "token-" + profile["id"] : ""; }

		// Only "me", the profile (id, first_name, last_name, name, email), and "me/invitable_friends",
		// {data: [{id (an invite token), name}]}, are known; otherwise null.
		public static Dictionary<string, object> graphRequest(string path)
		{
			if (loggedIn && path == "me/invitable_friends") return new Dictionary<string, object> { { "data", new List<object>(invitable) } };
			return loggedIn && path == "me" ? new Dictionary<string, object>(profile) : null;
		}

		// Printed, not sent; false without a session.
		public static bool appRequest(string message, IEnumerable<string> to)
		{
			if (!loggedIn) return false;
			Debug.Log("Facebook: app request \"" + message + "\" to " + string.Join(",", to));
			return true;
		}
	}
}
