/*
 * Builds a scrollable, searchable list of friends to ask for lives, ask for an unlock, invite, or
 * gift lives to, and then sends the chosen message. SendMessageWindow reacts to a Show WindowEvent
 * whose param selects the MessageType. It fetches friends from GameManager split into a main group
 * and a rest group, and instantiates one SendMessageItem row per friend; each row reports toggles
 * back through a callback. Four lists share the rows: listFriends holds all of them,
 * listFriendsDefault and listFriendsRest partition them, and listFriendsShown holds the rows
 * currently laid out by the search filter. Send splits the selected friends into server user ids
 * and Facebook ids, queues actions or Facebook requests for the type, then queues a Hide event.
 */
using FacebookSupport;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One friend row: it shows the avatar and either a name with a level name or a plain name, and
/// owns a toggle whose changes are reported to the window through the callback given to Init.
/// </summary>
public class SendMessageItem : MonoBehaviour
{
	public PlayerIconScript playerIcon;
	public tk2dUIToggleControl toggleControl;

	public tk2dTextMesh levelNameText;
	public tk2dTextMesh levelLevelText;
	public tk2dTextMesh rawNameText;

	protected FriendDataSendMessage friend;
	protected Action toggleCallback;


	/// <summary>
	/// Used by the search filter in updateFriends; reads the name straight from the stored friend
	/// data, so it needs Init to have run.
	/// </summary>
	public string Name
	{
		get	{ return friend.name; }
		private set { friend.name = value; }
	}

	/// <summary>
	/// Must run before OnToggle or Name are used, since both read the stored friend and callback. A
	/// level above zero picks the two-line layout; zero or less puts the name in rawNameText and
	/// blanks the other two texts. The toggle always starts off, so the window's SelectAll decides
	/// the initial selection.
	/// </summary>
	public void Init(FriendDataSendMessage friend, Action toggleCallback)
	{
		this.friend = friend;
		this.toggleCallback = toggleCallback;

		playerIcon.Init(this.friend.userId, this.friend.fbUid, this.friend.url);

		if (this.friend.level > 0)
		{
			levelNameText.Text = this.friend.name;
			levelLevelText.Text = GameUtils.GetLevelName(this.friend.level);
			rawNameText.Text = string.Empty;
		}
		else
		{
			rawNameText.Text = this.friend.name;
			levelNameText.Text = string.Empty;
			levelLevelText.Text = string.Empty;
		}

		toggleControl.IsOn = false;
	}

	public void OnToggle()
	{
		// The toggle is flipped here first and the window is told afterwards, so the window reads
		// the new state when it recounts the selection.
		toggleControl.IsOn = !toggleControl.IsOn;

		toggleCallback();
	}

	public FriendDataSendMessage GetFriend()
	{
		return friend;
	}
}

/// <summary>
/// Window controller; it only handles WindowEvents whose name matches its own GameObject name.
/// </summary>
public class SendMessageWindow : SafeEventListener
{
	public enum MessageType
	{
		AskLives = 0,
		AskUnlock = 1,
		Invite = 2,
		SendLives = 3
	}
	
	public GameObject messagesCont;
	public GameObject noMessagesCont;

	public GameObject connectFacebookButton;
	public GameObject inviteFriendsButton;
	public tk2dTextMesh inviteFriendsButtonText;

	public tk2dTextMesh titleText;
	public tk2dTextMesh subtitleText;
	public tk2dTextMesh noMessagesText;

	public tk2dUIScrollableArea scrollableArea;

	public float itemHeight;
	public float diffY;

	public tk2dUIToggleControl selectAll;
	public tk2dUITextInput searchText;
	public tk2dTextMesh emptyDisplayText;

	public tk2dTextMesh selectAllText;
	public tk2dTextMesh sendText;
	public tk2dSlicedSprite sendButton;

	public GameObject showMoreButton;
	public tk2dTextMesh moreText;

	/// <summary>
	/// Set on each Show from the event param and read again by Send, so a send uses the type the
	/// window was last shown with.
	/// </summary>
	protected MessageType type;
	
	/// <summary>
	/// Every row created by the last initContent, in the order main friends then rest friends.
	/// </summary>
	protected List<SendMessageItem> listFriends = new List<SendMessageItem>();
	/// <summary>
	/// Rows currently positioned in view by the filter; the select-all check and toggle act on
	/// these only.
	/// </summary>
	protected List<SendMessageItem> listFriendsShown = new List<SendMessageItem>();
	/// <summary>
	/// Rows shown when the search box is empty: the main friends plus any rest friends that were
	/// selected or revealed by ShowMore.
	/// </summary>
	protected List<SendMessageItem> listFriendsDefault = new List<SendMessageItem>();
	/// <summary>
	/// Rows kept behind the More button while the search is empty.
	/// </summary>
	protected List<SendMessageItem> listFriendsRest = new List<SendMessageItem>();
	/// <summary>
	/// Callback of the pending delayed removal scheduled on Hide; Show fires it at once through
	/// ThreadsafeTimer.FireAll.
	/// </summary>
	protected System.Action<object> removeLater;

	// Use this for initialization
	void Start ()
	{
		selectAllText.Text = T._("Select All");
		sendText.Text = T._("Send!");
		emptyDisplayText.Text = T._("Type Here...");
		searchText.emptyDisplayText = T._("Type Here...");

		inviteFriendsButtonText.Text = T._("Invite Friends!");
		moreText.Text = T._("MORE");

		// Without this registration HandleEvent never receives Show or Hide.
		EventManager.Instance.AddListener(this, "WindowEvent");
	}

	protected override void HandleEvent (IEvent e)
	{
		if (e is WindowEvent) 
		{
			WindowEvent we = e as WindowEvent;
			if (we.name.Equals(this.name))
			{
				if (we.action.Equals("Show")) 
				{
					// param carries the MessageType as an int; for example, InviteFriends queues
					// 2, which becomes Invite.
					this.type = (MessageType) we.param;
					ThreadsafeTimer.Instance.FireAll(removeLater);
					initContent();
				}
				else
				if (we.action.Equals("Hide")) 
				{
					// Rows are destroyed half a second after hiding, presumably so they stay
					// visible while the window closes; a Show before then removes them at once.
					ThreadsafeTimer.Instance.Later(0.5f, removeLater = (obj) => {
						removeContent();
					});
				}
			}
		}
	}

	public void InviteFriends() 
	{
		// Queues a Show for this same window with Invite as the param, so initContent rebuilds the
		// list for invitations.
		EventManager.Instance.QueueEvent(new WindowEvent("SendMessageWindow", "Show", (int) MessageType.Invite));
	}

	public void ConnectFacebook()
	{
		AnalyticsManager.Instance.SendEvent("ConnectFacebookSendMessage");

		EventManager.Instance.QueueEvent(new FacebookEvent(FacebookEvent.REGISTER));
	}

	protected void removeContent()
	{
		// Move out of the container before clearing
		showMoreButton.transform.parent = messagesCont.transform;

		// showMoreButton sits inside the content container while it is shown, so the reparenting
		// above keeps it from being destroyed along with the rows here.
		Utils.DestroyChildren(scrollableArea.contentContainer);
	}

	/// <summary>
	/// Rebuilds the whole list for the current type: sets the texts, clears the old rows, fetches
	/// friends, lays out rows from diffY downward, then applies the filter and the selection.
	/// </summary>
	protected void initContent()
	{
		if (this.type == MessageType.AskLives)
		{
			titleText.Text = T._("Ask For Lives");
			subtitleText.Text = T._("Select friends to ask for more lives.");
		}
		else
		if (this.type == MessageType.AskUnlock)
		{
			titleText.Text = T._("Ask For Unlock");
			subtitleText.Text = T._("Select friends to help you unlock the map.");
		}
		else
		if (this.type == MessageType.Invite)
		{
			titleText.Text = T._("Invite Friends");
			subtitleText.Text = T._("Invite your friends to play Ocean Blast, and get more FREE lives!");
		}
		else
		if (this.type == MessageType.SendLives)
		{
			titleText.Text = T._("Gift Lives");
			subtitleText.Text = T._("Send lives to your friends and get free lives in return!");
		}
	
		// Resets the scroll to the top without raising scroll events for the new content.
		scrollableArea.SetScrollPercentWithoutEvent(0.0f);

		removeContent();

		// Fresh lists drop the references to rows just destroyed by removeContent.
		listFriends = new List<SendMessageItem>();
		listFriendsDefault = new List<SendMessageItem>();
		listFriendsRest = new List<SendMessageItem>();

		List<FriendDataSendMessage> friendsMain = new List<FriendDataSendMessage>();
		List<FriendDataSendMessage> friendsRest = new List<FriendDataSendMessage>();

		if (this.type == MessageType.AskLives)
		{
			GameManager.Instance.GetSendMessageFriends(Constants.MESSAGE_TYPE_LIFE_ASK, out friendsMain, out friendsRest);
		}
		else
		if (this.type == MessageType.AskUnlock)
		{
			GameManager.Instance.GetSendMessageFriends(Constants.MESSAGE_TYPE_UNLOCK, out friendsMain, out friendsRest);
		}
		else
		if (this.type == MessageType.SendLives)
		{
			GameManager.Instance.GetSendMessageFriends(Constants.MESSAGE_TYPE_LIFE_SEND, out friendsMain, out friendsRest);
		}
		else
		if (this.type == MessageType.Invite)
		{
			// Invite has no rest group, so the More button never appears in this mode.
			friendsMain = GameManager.Instance.GetSendMessageFriendsInvite();
			friendsRest = new List<FriendDataSendMessage>();
		}

		// Rows are created in main-then-rest order, so rest friends start below the main ones
		// until the filter moves them.
		List<FriendDataSendMessage> friends = new List<FriendDataSendMessage>(friendsMain);
		friends.AddRange(friendsRest);

		// The empty state depends only on friendsMain; when main is empty, no rows are built even
		// if rest has friends.
		if (friendsMain.Count <= 0)
		{
			if (InitFacebookScript.IsFacebookEnabled())
			{
				noMessagesText.Text = T._("You've already sent this message to all of your friends today!");
			}
			else
			{
				noMessagesText.Text = T._("Connect to Facebook to exchange lives and gifts with your friends!");
			}

			Utils.ObjectActive(messagesCont, false);
			Utils.ObjectActive(noMessagesCont, true);

			if (InitFacebookScript.IsFacebookEnabled())
			{
				Utils.ObjectActive(connectFacebookButton, false);
				Utils.ObjectActive(inviteFriendsButton, true);
			}
			else
			{
				Utils.ObjectActive(connectFacebookButton, true);
				Utils.ObjectActive(inviteFriendsButton, false);
			}
		}
		else
		{
			Utils.ObjectActive(messagesCont, true);
			Utils.ObjectActive(noMessagesCont, false);

			// Rows step downward from diffY. For example, diffY 0 and itemHeight 50 put three rows
			// at 0, -50 and -100, and posY ends at -150.
			float posY = diffY;

			foreach (FriendDataSendMessage f in friends)
			{
				// Create SendMessageItem
				GameObject go = Instantiate(Resources.Load("SendMessageItem")) as GameObject;
				go.transform.parent = scrollableArea.contentContainer.transform;
				go.transform.localPosition = new Vector3(0.0f, posY, 0.0f);
				go.transform.localScale = Vector3.one;

				SendMessageItem item = go.GetComponent<SendMessageItem>();
				item.Init(f, onFriendToggle);

				listFriends.Add(item);

				bool isMain = friendsMain.Contains(f);
				if (isMain)
				{
					listFriendsDefault.Add(item);
				}
				else
				{
					listFriendsRest.Add(item);
				}

				posY -= itemHeight;
			}

			// Add Show More button
			if (showMore(friendsRest.Count > 0, posY))
			{
				posY -= itemHeight;
			}

			// Set Content Length
			scrollableArea.ContentLength = Mathf.Abs(posY);

			// Repositions the rows into the filtered layout, moving hidden rows off-screen and
			// placing the More button after the visible ones.
			FilterFriends();

			// All rows start off, so unless no row is shown, SelectAll finds them not all selected
			// and turns every shown row on.
			SelectAll();
		}

		searchText.Text = string.Empty;
		searchText.SetFocus(false);
	}

	/// <summary>
	/// Places the More button at pos inside the scroll content, or hides it. It returns doShow so
	/// callers know whether to reserve a row for the button.
	/// </summary>
	protected bool showMore(bool doShow, float pos)
	{
		if (doShow)
		{
			showMoreButton.transform.parent = scrollableArea.contentContainer.transform;
			showMoreButton.transform.localPosition = new Vector3(0.0f, pos, 0.0f);
			Utils.ObjectActive(showMoreButton, true);
		}
		else
		{
			Utils.ObjectActive(showMoreButton, false);
		}

		return doShow;
	}

	/// <summary>
	/// Empty text shows the default rows and allows the More button. Otherwise every row whose name
	/// contains the text, ignoring case, is shown and More is hidden; for example, "an" matches
	/// "Dana" and "ANNA".
	/// </summary>
	protected void updateFriends(string text)
	{
		if (text.Length <= 0)
		{
			// Show Default
			updateFriendItems(listFriendsDefault, listFriendsRest, true);
		}
		else
		{
			// Filter by text
			text = text.ToLower();

			List<SendMessageItem> filteredFriends = new List<SendMessageItem>();
			List<SendMessageItem> hiddenFriends = new List<SendMessageItem>();

			foreach (SendMessageItem f in listFriends)
			{
				if (f.Name.ToLower().Contains(text))
				{
					filteredFriends.Add(f);
				}
				else
				{
					hiddenFriends.Add(f);
				}
			}

			updateFriendItems(filteredFriends, hiddenFriends, false);
		}
	}

	/// <summary>
	/// Hidden rows are parked at y -10000 rather than disabled, so they keep their toggle state and
	/// still count in getSelectedFriends.
	/// </summary>
	protected void updateFriendItems(List<SendMessageItem> filteredFriends, List<SendMessageItem> hiddenFriends, bool shouldShowMore)
	{
		// Copied so that later changes to the caller's list, such as ShowMore adding to
		// listFriendsDefault, do not alter the shown set.
		listFriendsShown = new List<SendMessageItem>(filteredFriends);

		float posY = diffY;

		foreach (SendMessageItem f in filteredFriends)
		{
			f.transform.localPosition = new Vector3(0.0f, posY, 0.0f);
			posY -= itemHeight;
		}

		foreach (SendMessageItem f in hiddenFriends)
		{
			f.transform.localPosition = new Vector3(0.0f, -10000.0f, 0.0f);
		}

		// More appears only in the default view and only while some rows remain hidden.
		if (shouldShowMore && hiddenFriends.Count > 0)
		{
			showMore(true, posY);
			posY -= itemHeight;
		}
		else
		{
			showMore(false, 0.0f);
		}

		scrollableArea.ContentLength = Mathf.Abs(posY);

		// Re-evaluated against the new shown set, because select-all reflects only the visible
		// rows.
		checkSelectAll();
	}

	public void FilterFriends() 
	{
		Utils.DebugLog("FilterFriends: %s", searchText.Text);

		updateFriends(searchText.Text);
	}

	public void ClearText()
	{
		searchText.Text = string.Empty;
		searchText.SetFocus(false);

		FilterFriends();
	}

	/// <summary>
	/// Promotes any selected rest row into the default list, so it stays visible when the search is
	/// cleared instead of hiding behind More.
	/// </summary>
	protected void updateFriendLists()
	{
		foreach (SendMessageItem f in listFriends)
		{
			if (f.toggleControl.IsOn && listFriendsRest.Contains(f))
			{
				listFriendsRest.Remove(f);
				listFriendsDefault.Add(f);
			}
		}
	}

	/// <summary>
	/// The callback handed to every row's Init; it runs after that row's toggle has already
	/// flipped.
	/// </summary>
	protected void onFriendToggle()
	{
		checkSelectAll();

		updateFriendLists();
	}

	protected void checkSelectAll()
	{
		bool allOn = areAllItemsSelected();

		Utils.DebugLog("Is All Selected? %s", allOn ? "true" : "false");

		selectAll.IsOn =  allOn;

		updateSendButton();
	}

	/// <summary>
	/// Returns true for an empty shown list, since no row fails the check.
	/// </summary>
	protected bool areAllItemsSelected()
	{
		bool allOn = true;

		foreach (SendMessageItem f in listFriendsShown)
		{
			if (!f.toggleControl.IsOn)
			{
				allOn = false;
				break;
			}
		}

		return allOn;
	}

	/// <summary>
	/// Acts as a toggle: if every shown row is on, all shown rows turn off; otherwise all of them
	/// turn on. Rows hidden by the filter keep their state.
	/// </summary>
	public void SelectAll() 
	{
		bool allOn = areAllItemsSelected();

		foreach (SendMessageItem f in listFriendsShown)
		{
			f.toggleControl.IsOn = !allOn;
		}

		checkSelectAll();
		updateSendButton();
		updateFriendLists();
	}

	/// <summary>
	/// Only the sprite changes here; Send itself also does nothing when nothing is selected.
	/// </summary>
	protected void updateSendButton()
	{
		List<FriendDataSendMessage> selectedFriends = getSelectedFriends();

		if (selectedFriends.Count > 0)
		{
			sendButton.SetSprite("button_highlight");
		}
		else
		{
			sendButton.SetSprite("button_disabled");
		}
	}

	protected List<FriendDataSendMessage> getSelectedFriends()
	{
		List<FriendDataSendMessage> selectedFriends = new List<FriendDataSendMessage>();

		// Reads all rows, not only the shown ones, so selections hidden by the search are still
		// sent.
		foreach (SendMessageItem f in listFriends)
		{
			if (f.toggleControl.IsOn)
			{
				selectedFriends.Add(f.GetFriend());
			} 
		}

		return selectedFriends;
	}

	/// <summary>
	/// Moves every rest row into the default group, then re-lays out with the current search text.
	/// With an empty search all rows appear, and More hides because no rows remain hidden.
	/// </summary>
	public void ShowMore()
	{
		Utils.DebugLog("showMore");

		foreach (SendMessageItem f in listFriendsRest)
		{
			listFriendsDefault.Add(f);
		}

		listFriendsRest = new List<SendMessageItem>();

		// Refreshes the select-all state and the send button before the layout changes.
		onFriendToggle();

		updateFriends(searchText.Text);
	}

	/// <summary>
	/// A friend with both a user id and a Facebook id lands in both lists, and so gets both a
	/// server action and a Facebook request.
	/// </summary>
	public void Send() 
	{
		List<FriendDataSendMessage> selectedFriends = getSelectedFriends();

		List<long> userIds = new List<long>();

		foreach (FriendDataSendMessage f in selectedFriends)
		{
			// Friends whose id equals Constants.USER_NONE get no server action and are reached
			// only through their Facebook id.
			if (f.userId != Constants.USER_NONE)
			{
				userIds.Add(f.userId);
			}
		}
		
		List<string> fbUids = new List<string>();
		
		foreach (FriendDataSendMessage f in selectedFriends)
		{
			if (f.fbUid != null && f.fbUid.Length > 0)
			{
				fbUids.Add(f.fbUid);
			}
		}

		if (selectedFriends.Count > 0)
		{
			// Reports the type name, the total selected, and the server and Facebook recipient
			// counts.
			AnalyticsManager.Instance.SendMessage(type.ToString(), selectedFriends.Count, userIds.Count, fbUids.Count);

			if (this.type == MessageType.AskLives)
			{
				if (userIds.Count > 0)
				{
					foreach (long userId in userIds)
					{
						ActionData action = new ActionData();
						action.action = Constants.ACTION_MESSAGE_SENT;
						action.intParam1 = Constants.MESSAGE_TYPE_LIFE_ASK;
						action.longParam1 = userId;
						// Queues one server action per user, then marks the local FriendData with
						// the message type through SetMessageValue when that friend is found.
						ConnectionManager.Instance.QueueAction(action);

						FriendData friend = GameManager.Instance.GetFriendById(userId);
						if (friend != null)
						{
							friend.SetMessageValue(Constants.MESSAGE_TYPE_LIFE_ASK);
						}
					}
				}

				if (fbUids.Count > 0)
				{
					InitFacebookScript.AskLife(fbUids);
				}
			}
			else
		    if (this.type == MessageType.AskUnlock)
			{
				if (userIds.Count > 0)
				{
					foreach (long userId in userIds)
					{
						ActionData action = new ActionData();
						action.action = Constants.ACTION_MESSAGE_SENT;
						action.intParam1 = Constants.MESSAGE_TYPE_UNLOCK;
						action.longParam1 = userId;
						ConnectionManager.Instance.QueueAction(action);

						FriendData friend = GameManager.Instance.GetFriendById(userId);
						if (friend != null)
						{
							friend.SetMessageValue(Constants.MESSAGE_TYPE_UNLOCK);
						}
					}
				}
				
				if (fbUids.Count > 0)
				{
					InitFacebookScript.AskUnlock(fbUids);
				}
			}
			else
			if (this.type == MessageType.SendLives)
			{
				if (userIds.Count > 0)
				{
					foreach (long userId in userIds)
					{
						ActionData action = new ActionData();
						action.action = Constants.ACTION_MESSAGE_SENT;
						action.intParam1 = Constants.MESSAGE_TYPE_LIFE_SEND;
						action.longParam1 = userId;
						ConnectionManager.Instance.QueueAction(action);

						FriendData friend = GameManager.Instance.GetFriendById(userId);
						if (friend != null)
						{
							friend.SetMessageValue(Constants.MESSAGE_TYPE_LIFE_SEND);
						}

						// Stats and challenge progress are counted once per server user;
						// Facebook-only recipients do not add to them.
						GameManager.Instance.Stats.FriendLivesSent++;
						GameManager.Instance.Challenge.FriendLifeSent();
					}
				}
				
				if (fbUids.Count > 0)
				{
					InitFacebookScript.SendLife(fbUids);
				}
			}
			else
			if (this.type == MessageType.Invite)
			{
				// Invite uses only Facebook ids, so selected friends without one are ignored in
				// this mode.
				if (fbUids.Count > 0)
				{
					InitFacebookScript.AskInvite(fbUids);

					GameManager.Instance.Challenge.FriendsInvited(fbUids.Count);
				}
			}

			// The window closes only when something was selected; Hide then schedules the row
			// removal in HandleEvent.
			EventManager.Instance.QueueEvent(new WindowEvent("SendMessageWindow", "Hide"));
		}
	}
}
