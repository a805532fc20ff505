/*
 * Shows the player's inbox. MessagesWindow rebuilds the list from GameManager.Messages on Show and
 * on MESSAGES or FACEBOOK value updates. It stacks one MessageItem prefab per message downward by
 * itemHeight. With no messages it shows a placeholder that offers either Send Lives or Connect
 * Facebook, depending on whether Facebook is enabled. Each MessageItem labels itself by message
 * type and, on accept or cancel, hides its buttons and reports the acknowledgement to the server.
 * For life gifts it adds a life and may send one back. It then removes the message from
 * GameManager and queues a MESSAGES update, which makes the window rebuild the whole list.
 */
using System.Collections.Generic;
using UnityEngine;
 
public class MessageItem : MonoBehaviour
{
	public PlayerIconScript playerIcon;
	public tk2dSprite iconSprite;
	public tk2dTextMesh mainText;
	public GameObject buttonCont;
	public GameObject button2Cont;
	public tk2dTextMesh buttonText;
 
	/// <summary>
	/// Set by Init; OnClick and OnCancel read it, so Init must run before either button is used.
	/// </summary>
	protected MessageData message;
 
	public void Init(MessageData message)
	{
		this.message = message;
 
		playerIcon.Init(message.senderId, message.senderFbUid, string.Empty);
 
		// A null or empty sender name falls back to the translated "Someone".
		string senderName = (message.senderName == null || message.senderName.Length <= 0) ? T._("Someone") : message.senderName;
		if (message.type == Constants.MESSAGE_TYPE_LIFE_SEND)
		{
			mainText.Text = Sprintf.s(T._("%s just gave you a life!"), senderName);
			// The label reflects getSendBack at Init time; acknowledgeMessage checks it again when
			// the button is pressed.
			buttonText.Text = getSendBack() ? T._("Accept & Send") : T._("Accept");
			iconSprite.SetSprite("bottom_bar_life_raw");
			animateHeart();
 
		}
		else if (message.type == Constants.MESSAGE_TYPE_LIFE_SEND_ASKED)
		{
			mainText.Text = Sprintf.s(T._("%s is sending you the life you asked for!"), senderName);
			buttonText.Text = getSendBack() ? T._("Accept & Send") : T._("Accept");
			iconSprite.SetSprite("bottom_bar_life_raw");
			animateHeart();
		}
		else if (message.type == Constants.MESSAGE_TYPE_LIFE_ASK)
		{
			mainText.Text = Sprintf.s(T._("%s is asking for a life!"), senderName);
			buttonText.Text = T._("Send");
			iconSprite.SetSprite("bottom_bar_lives");
		}
		else if (message.type == Constants.MESSAGE_TYPE_UNLOCK)
		{
			mainText.Text = Sprintf.s(T._("%s wants your help unlocking more levels!"), senderName);
			buttonText.Text = T._("Help Out");
			iconSprite.SetSprite("bottom_bar_unlock");
		}
		else
		{
			// Unknown types set only the button label, so mainText and the icon keep whatever the
			// prefab holds.
			buttonText.Text = T._("Accept");
		}
	}
 
	protected void animateHeart()
	{
		// Pulses the heart from scale 0.9 to 1 in 0.3 seconds and back to 0.9 in 0.8 seconds.
		pQueue queue = pQueue.AddQueue(iconSprite.gameObject, true);
		queue.AddTween(iconSprite.gameObject, pTweenParams.BuildF(0.9f, 1, 0.3f, pEasing.EaseType.easeInOutSine, "ptuLocalScale"), 0.3f);
		queue.AddTween(iconSprite.gameObject, pTweenParams.BuildF(1, 0.9f, 0.8f, pEasing.EaseType.easeOutSine, "ptuLocalScale"), 0.8f);
	}
 
	/// <summary>
	/// Returns true only when the sender is found among the player's friends and that friend has no
	/// LIFE_SEND message value set yet. An unknown sender gives false.
	/// </summary>
	protected bool getSendBack()
	{
		FriendData data = GameManager.Instance.GetFriendById(message.senderId);
		if (data == null) return false;
 
		if (!data.HasMessageValue(Constants.MESSAGE_TYPE_LIFE_SEND)) return true;
		return false;
	}
 
	public void OnCancel()
	{
		acknowledgeMessage(false);
	}
 
	public void OnClick()
	{
		acknowledgeMessage(true);
	}
 
	private void acknowledgeMessage(bool isAccepted)
	{
		// Both button containers are hidden before the action is queued, so the item offers no
		// second press while it waits to be removed.
		Utils.ObjectActive(buttonCont, false);
		Utils.ObjectActive(button2Cont, false);
 
		ActionData action = new ActionData();
		action.action = Constants.ACTION_MESSAGE_ACKNOWLEDGED;
		action.intParam1 = message.messageId;
		// The server gets 1 for accepted and 0 for declined.
		action.intParam2 = isAccepted ? 1 : 0;
		ConnectionManager.Instance.QueueAction(action);
 
		if (isAccepted)
		{
			if (message.type == Constants.MESSAGE_TYPE_LIFE_SEND ||
			    message.type == Constants.MESSAGE_TYPE_LIFE_SEND_ASKED)
			{
				// At the lives cap the gifted life is not added, but the message is still
				// acknowledged and removed.
				if (GameManager.Instance.Lives < GameUtils.GetMAX_LIVES())
				{
					GameManager.Instance.Lives += 1;
					EventManager.Instance.QueueEvent (new ValueUpdateEvent (ValueUpdateEvent.LIVES));
				}
 
				if (getSendBack())
				{
					FriendData fData = GameManager.Instance.GetFriendById(message.senderId);
					if (fData != null)
					{
						action = new ActionData();
						action.action = Constants.ACTION_MESSAGE_SENT;
						action.intParam1 = Constants.MESSAGE_TYPE_LIFE_SEND;
						action.longParam1 = fData.userId;
						ConnectionManager.Instance.QueueAction(action);
 
						// Marking the friend makes later getSendBack calls for this sender return
						// false, so one life goes back per marked friend.
						fData.SetMessageValue(Constants.MESSAGE_TYPE_LIFE_SEND);
						// The Facebook request is sent only for a friend whose fbUid is longer
						// than one character.
						if (fData.fbUid != null && fData.fbUid.Length > 1)
						{
							List<string> fbFriendUids = new List<string>();
							fbFriendUids.Add(fData.fbUid);
							InitFacebookScript.SendLife(fbFriendUids);
						}
 
						GameManager.Instance.Stats.FriendLivesSent++;
						GameManager.Instance.Challenge.FriendLifeSent();
					}
				}
			}
		}
 
		// Both accept and cancel end here, so every acknowledged message leaves the local list.
		GameManager.Instance.RemoveMessage(message.messageId);
 
		// The MESSAGES update makes MessagesWindow rebuild the list, which destroys this item
		// along with the rest.
		EventManager.Instance.QueueEvent(new ValueUpdateEvent(ValueUpdateEvent.MESSAGES));
	}
}
 
public class MessagesWindow : SafeEventListener
{
	public GameObject noMessagesCont;
	public tk2dTextMesh titleText;
	public tk2dTextMesh noMessagesText;
	public GameObject connectFacebookButton;
	public GameObject sendLivesButton;
	public tk2dTextMesh sendLivesButtonText;
 
	public tk2dUIScrollableArea scrollableArea;
	/// <summary>
	/// itemHeight is the vertical step between items, and diffY is the y position of the first
	/// item.
	/// </summary>
	public float itemHeight;
	public float diffY;
 
	private void Start()
	{
		titleText.Text = T._("Messages");
		sendLivesButtonText.Text = T._("Send Lives!");
 
		EventManager.Instance.AddListener(this, "ValueUpdateEvent");
		EventManager.Instance.AddListener(this, "WindowEvent");
	}
 
	protected override void HandleEvent(IEvent e)
	{
		if(e is WindowEvent)
		{
			WindowEvent we = (WindowEvent) e;
			if(we.name.Equals(name))
			{
				if(we.action.Equals("Show"))
				{
					initContent();
				}
			}
		}
		else if(e is ValueUpdateEvent)
		{
			// The server's refresh, an acknowledged message and a Facebook connect redraw the list.
			ValueUpdateEvent ve = (ValueUpdateEvent) e;
			if(ve.type == ValueUpdateEvent.MESSAGES || ve.type == ValueUpdateEvent.FACEBOOK)
			{
				initContent();
			}
		}
	}
 
	/// <summary>
	/// The messages button of the lives and coins bar; the list is fetched again as the window opens.
	/// </summary>
	public void ShowWindow()
	{
		ConnectionManager.Instance.RefreshMessages();
		EventManager.Instance.QueueEvent(new WindowEvent("MessagesWindow", "Show"));
	}
 
	public void SendLives()
	{
		// Opens SendMessageWindow in its send-lives mode, passed as the first integer parameter.
		EventManager.Instance.QueueEvent(new WindowEvent("SendMessageWindow", "Show", (int)SendMessageWindow.MessageType.SendLives, 0, 0, 0));
	}
 
	public void ConnectFacebook()
	{
		AnalyticsManager.Instance.SendEvent("ConnectFacebookMessages");
 
		EventManager.Instance.QueueEvent(new FacebookEvent(FacebookEvent.REGISTER));
	}
 
	protected void initContent()
	{
		// Scroll goes back to the top and old items are destroyed before anything is built, so
		// each call draws the list from scratch.
		scrollableArea.SetScrollPercentWithoutEvent(0);
		float yPos = diffY;
		Utils.DestroyChildren(scrollableArea.contentContainer);
 
		List<MessageData> messages = GameManager.Instance.Messages;
 
		if(messages.Count <= 0)
		{
			Utils.ObjectActive(noMessagesCont, true);
 
			// The empty state offers Send Lives when Facebook is enabled, and Connect Facebook
			// otherwise.
			if(InitFacebookScript.IsFacebookEnabled())
			{
				noMessagesText.Text = T._("You have no messages right now.\nSend lives to your friends and get some lives in return!");
 
				Utils.ObjectActive(connectFacebookButton, false);
				Utils.ObjectActive(sendLivesButton, true);
			}
			else
			{
				noMessagesText.Text = T._("You have no messages right now.")+"\n"+T._("Connect to Facebook to exchange lives and gifts with your friends!");
 
				Utils.ObjectActive(connectFacebookButton, true);
				Utils.ObjectActive(sendLivesButton, false);
			}
		}
		else
		{
			Utils.ObjectActive(noMessagesCont, false);
 
			for(int i=0; i < messages.Count; ++i)
			{
				GameObject item = Instantiate(Resources.Load("MessageItem")) as GameObject;
				item.transform.parent = scrollableArea.contentContainer.transform;
				item.transform.localPosition = new Vector3(0, yPos, 0);
				item.transform.localScale = Vector3.one;
 
				item.GetComponent<MessageItem>().Init(messages[i]);
 
				// After n items yPos equals diffY minus n times itemHeight. For example, diffY -50
				// and itemHeight 100 with 3 items end at -350.
				yPos -= itemHeight;
			}
 
			// The content length is the absolute final yPos, 350 in the example above, which
			// includes the diffY offset.
			scrollableArea.ContentLength = Mathf.Abs(yPos);
		}
	}
}
