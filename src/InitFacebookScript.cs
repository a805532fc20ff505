using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's Facebook glue over the Prime31 plug-in. Its object in the start scene listens for
/// FacebookEvent: REGISTER logs in and links the Facebook profile to the player, LOG_OUT unlinks it.
/// App requests (lives, unlock help, invitations) go through the static members.
/// </summary>
public class InitFacebookScript : SafeEventListener {
	/// <summary>
	/// The e-mail of the logged-in Facebook profile, empty without one.
	/// </summary>
	public static string email = string.Empty;

	public static bool IsFacebookEnabled() {
		return Prime31.FacebookCombo.isSessionValid();
	}

	public static void SendLife(List<string> fbUids) {
		Prime31.FacebookCombo.appRequest(T._("Here is a life for you!"), fbUids);
	}

	public static void AskLife(List<string> fbUids) {
		Prime31.FacebookCombo.appRequest(T._("Could you send me a life?"), fbUids);
	}

	public static void AskUnlock(List<string> fbUids) {
		Prime31.FacebookCombo.appRequest(T._("Could you help me unlock the next area?"), fbUids);
	}

	public static void AskInvite(List<string> fbUids) {
		Prime31.FacebookCombo.appRequest(T._("Come and play with me!"), fbUids);
	}

	void Awake() {
		DontDestroyOnLoad(gameObject);
		EventManager.Instance.AddListener(this, "FacebookEvent");
	}

	protected override void HandleEvent(IEvent e) {
		FacebookEvent fe = (FacebookEvent)e;
		if (fe.type == FacebookEvent.REGISTER) {
			register();
		}
		else if (fe.type == FacebookEvent.LOG_OUT) {
			logOut();
		}
		// The windows waiting on the connection (settings, messages) redraw either way.
		EventManager.Instance.QueueEvent(new ValueUpdateEvent(ValueUpdateEvent.FACEBOOK));
	}

	/// <summary>
	/// The server links the profile to the player's account, so a player not yet registered there is
	/// told to go online first.
	/// </summary>
	void register() {
		if (!MobilePrefs.Instance.IsUserRegistered) {
			showDialog("NotRegistered");
			return;
		}
		if (!Prime31.FacebookCombo.login()) {
			return;
		}
		Dictionary<string, object> me = Prime31.FacebookCombo.graphRequest("me");
		GameManager.Instance.Fbuid = Json.Deserializer.SafeString(me, "id", string.Empty);
		GameManager.Instance.FirstName = Json.Deserializer.SafeString(me, "first_name", string.Empty);
		GameManager.Instance.FullName = Json.Deserializer.SafeString(me, "name", string.Empty);
		email = Json.Deserializer.SafeString(me, "email", string.Empty);
		// The friends who don't play yet, for the invitation window.
		List<FacebookInviteData> invite = new List<FacebookInviteData>();
		object invitable = Json.Deserializer.SafeObject(Prime31.FacebookCombo.graphRequest("me/invitable_friends"), "data");
		foreach (object o in invitable as List<object> ?? new List<object>()) {
			FacebookInviteData f = new FacebookInviteData();
			f.inviteToken = Json.Deserializer.SafeString((Dictionary<string, object>)o, "id", string.Empty);
			f.name = Json.Deserializer.SafeString((Dictionary<string, object>)o, "name", string.Empty);
			invite.Add(f);
		}
		GameManager.Instance.InviteFriends = invite;

		ActionData update = new ActionData();
		update.action = Constants.ACTION_FACEBOOK_UPDATE;
		update.stringParam1 = GameManager.Instance.Fbuid;
		update.stringParam2 = GameManager.Instance.FirstName;
		update.stringParam3 = GameManager.Instance.FullName;
		update.stringParam4 = email;
		// The server answers the coins a first link earns (FACEBOOK_CONNECT_COINS), none after that.
		ConnectionManager.Instance.SendAction(update, (response) => {
			GameManager.Instance.Coins += response.intParam1;
			EventManager.Instance.QueueEvent(new ValueUpdateEvent(ValueUpdateEvent.COINS));
		});
		sendFriendsUpdate(Constants.ACTION_FRIENDS_UPDATE);

		if (GameManager.Instance.Challenge != null) {
			GameManager.Instance.Challenge.FacebookConnected();
		}
		showDialog("Connected");
	}

	void logOut() {
		Prime31.FacebookCombo.logout();
		GameManager.Instance.Fbuid = string.Empty;
		GameManager.Instance.FirstName = string.Empty;
		GameManager.Instance.FullName = string.Empty;
		email = string.Empty;
		GameManager.Instance.InviteFriends = new List<FacebookInviteData>();
		// The account's messages go with it; the FACEBOOK update below redraws the messages window.
		GameManager.Instance.Messages = new List<MessageData>();
		sendFriendsUpdate(Constants.ACTION_FACEBOOK_LOG_OUT);
		showDialog("Disconnected");
	}

	/// <summary>
	/// The friends list changes with the link, so it is fetched again once the server has the action.
	/// </summary>
	void sendFriendsUpdate(int actionId) {
		ActionData action = new ActionData();
		action.action = actionId;
		ConnectionManager.Instance.SendAction(action, (response) => ConnectionManager.Instance.RefreshMessages());
	}

	void showDialog(string category) {
		EventManager.Instance.QueueEvent(new WindowEvent("FacebookConnectDialog", "Show", category, null));
	}
}
