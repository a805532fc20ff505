/*
 * Asks the player to rate the game with three buttons. Each button sends its own analytics event.
 * Love it opens RateYesDialog, Hate it opens RateNoDialog, and Cancel opens nothing. All three
 * close the dialog through onClose. The Show handler does no work.
 */
using UnityEngine;
 
public class ModalRateDialog : SafeEventListener
{
	public tk2dTextMesh titleText;
	public tk2dTextMesh goodText;
	public tk2dTextMesh badText;
	public tk2dTextMesh cancelText;
 
	private void Awake()
	{
		titleText.Text = T._("Hey! How do you like the game?");
		goodText.Text = T._("Love it");
		badText.Text = T._("Hate it");
		cancelText.Text = T._("Cancel");

		EventManager.Instance.AddListener(this, "WindowEvent");
	}
 
	protected override void HandleEvent(IEvent e)
	{
		WindowEvent we = (WindowEvent) e;
 
		if(we.name.Equals(name) && we.action.Equals("Show"))
		{
		}
	}
 
	public void GoodCallback()
	{
		AnalyticsManager.Instance.SendEvent("ModalRateGood");
		EventManager.Instance.QueueEvent(new WindowEvent("RateYesDialog", "Show", "Modal", null));
 
		onClose();
	}
 
	public void BadCallback()
	{
		AnalyticsManager.Instance.SendEvent("ModalRateBad");
		EventManager.Instance.QueueEvent(new WindowEvent("RateNoDialog", "Show", "Modal", null));
 
		onClose();
	}
 
	public void CancelCallback()
	{
		AnalyticsManager.Instance.SendEvent("ModalRateClose");
 
		onClose();
	}
 
	private void onClose()
	{
		EventManager.Instance.QueueEvent(new WindowEvent("ModalRateDialog", "Hide", 0, 0, 0, 0));
		// The rate popup is switched off after any of the three answers, Cancel included.
		MobilePrefs.Instance.RatePopupEnabled = false;
	}
}
