/*
 * Feedback window that offers a support conversation. It records the referrer category from its
 * Show event. Either button reports that choice to analytics together with the server's rate
 * settings and queues the window's own Hide.
 */
using UnityEngine;

public class RateNoDialog : SafeEventListener
{
	public tk2dTextMesh titleText;
	public tk2dTextMesh subtitleText;
	public tk2dTextMesh mainText;
	public tk2dTextMesh contactText;

	
	/// <summary>
	/// Set from the category of the latest Show event for this window and sent with every analytics
	/// call; it stays empty until such an event arrives.
	/// </summary>
	private string referrer = string.Empty;

	void Awake()
	{
		titleText.Text = T._("Feedback");
		subtitleText.Text = T._("Sorry to hear that");
		mainText.Text = T._("We'd love to know how we can make Ocean Blast better for you!");
		contactText.Text = T._("Contact the Team");
		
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
	
	
	public void FeedbackCallback()
	{
		// The support conversation opens before the window is hidden.
		HelpshiftMgr.Instance.ShowConversation();
		
		AnalyticsManager.Instance.RateDialogNo("Feedback", referrer, ConnectionManager.Instance.ServerParams.ShowRateFromLevel, ConnectionManager.Instance.ServerParams.ShowRateLevelsWonSession);
		EventManager.Instance.QueueEvent(new WindowEvent("RateNoDialog", "Hide", 0, 0, 0, 0));
	}
	
	public void CloseCallback()
	{
		AnalyticsManager.Instance.RateDialogNo("Close", referrer, ConnectionManager.Instance.ServerParams.ShowRateFromLevel, ConnectionManager.Instance.ServerParams.ShowRateLevelsWonSession);
		EventManager.Instance.QueueEvent(new WindowEvent("RateNoDialog", "Hide", 0, 0, 0, 0));
	}
}
