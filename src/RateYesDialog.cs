/*
 * Window that asks the player to rate the app or invite friends. The Show event's category is kept
 * as referrer. Each button reports its choice to analytics together with the server's rate
 * settings.
 */
using UnityEngine;

public class RateYesDialog : SafeEventListener
{
	public tk2dTextMesh titleText;
	public tk2dTextMesh subtitleText;
	public tk2dTextMesh mainText;
	public tk2dTextMesh rateText;
	public tk2dTextMesh friendsText;

	
	/// <summary>
	/// Set by Rate or InviteFriends so that closing afterward sends no extra Close event; it is
	/// never cleared, so it holds for this component's lifetime.
	/// </summary>
	private bool actionTaken = false;
	
	private string referrer = string.Empty;

	void Awake()
	{
		titleText.Text = T._("Feedback");
		subtitleText.Text = T._("Good to hear!");
		mainText.Text = T._("Would you mind taking a moment to rate Ocean Blast? Thanks for your support!");
		rateText.Text = T._("Rate It!");
		friendsText.Text = T._("Tell Your Friends");
		
		EventManager.Instance.AddListener(this, "WindowEvent");
	}
	
	protected override void HandleEvent (IEvent e)
	{
		WindowEvent we = (WindowEvent)e;
		if (we.name.Equals(name) && we.action.Equals("Show"))
		{
			referrer = we.category;
		}
	}
	
	public void RateCallback()
	{
		// Rating leaves the window open; only CloseCallback hides it.
		GUIUtils.OpenAppStoreRate();
		actionTaken = true;
		
		AnalyticsManager.Instance.RateDialogYes("Rate", referrer, ConnectionManager.Instance.ServerParams.ShowRateFromLevel, ConnectionManager.Instance.ServerParams.ShowRateLevelsWonSession);
	}
	
	public void FriendsCallback()
	{
		actionTaken = true;
		AnalyticsManager.Instance.RateDialogYes("InviteFriends", referrer, ConnectionManager.Instance.ServerParams.ShowRateFromLevel, ConnectionManager.Instance.ServerParams.ShowRateLevelsWonSession);
		// Opens the invite message window without hiding this one.
		EventManager.Instance.QueueEvent(new WindowEvent("SendMessageWindow", "Show", (int)SendMessageWindow.MessageType.Invite, 0, 0, 0));
	}
	
	public void CloseCallback()
	{
		if (!actionTaken) {
			AnalyticsManager.Instance.RateDialogYes("Close", referrer, ConnectionManager.Instance.ServerParams.ShowRateFromLevel, ConnectionManager.Instance.ServerParams.ShowRateLevelsWonSession);
		}
		
		EventManager.Instance.QueueEvent(new WindowEvent("RateYesDialog", "Hide", 0, 0, 0, 0));
	}
	
}
