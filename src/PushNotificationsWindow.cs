/*
 * Asks the player to turn on notifications. Awake fills the localized labels and listens for
 * window events. Each button queues the window's own Hide and sends an analytics event carrying
 * the highest unlocked level id.
 */
using System;
using UnityEngine;

public class PushNotificationsWindow : SafeEventListener
{
	public tk2dTextMesh titleText;
	public tk2dTextMesh descriptionText;
	public tk2dTextMesh buttonText;
	
	void Awake()
	{
		titleText.Text = T._("Notifications");
		descriptionText.Text = T._("Turn on notifications and we'll tell you when your lives are full!");
		buttonText.Text = T._("Turn On");
		
		// Subscribes by event type name; HandleEvent then filters by this window's name.
		EventManager.Instance.AddListener(this, "WindowEvent");
	}
	
	protected override void HandleEvent(IEvent e)
	{
		if (e is WindowEvent) {
			WindowEvent we = (WindowEvent)e;
			
			if (we.name.Equals(name) && we.action.Equals("Show")) {
				
			}
		}
	}
	
	public void Accept()
	{
		AnalyticsManager.Instance.SendEventParameter("RegisterNotificationsAccept", GameManager.Instance.GetHighestUnlockedLevelId());
		EventManager.Instance.QueueEvent(new WindowEvent("PushNotificationsWindow", "Hide", 0, 0, 0, 0));
		// Accepted: not asked again (closing asks again at the next level reached).
		MobilePrefs.Instance.PushPopupEnabled = false;
	}
	
	public void CloseForNow()
	{
		// Leaves PushPopupEnabled unchanged, unlike Accept, so the prompt stays enabled.
		EventManager.Instance.QueueEvent(new WindowEvent("PushNotificationsWindow", "Hide", 0, 0, 0, 0));
		AnalyticsManager.Instance.SendEventParameter("RegisterNotificationsClose", GameManager.Instance.GetHighestUnlockedLevelId());
	}
	
}
