/*
 * Lets a player who has cleared the last level leave an email for new-level notices.
 * NewLevelsEnterEmailContScript shows its banner only while master visibility is on and the
 * highest level is completed. It re-checks on EMAIL, MAP or ALL value updates. Tapping the banner
 * opens NewLevelsNotifyEmailWindow, which prefills the input. Accept sends text containing "@" to
 * the server and stores it. It then queues EMAIL so the banner switches to its "coming soon"
 * state; the window hides either way.
 */
using UnityEngine;
 
public class NewLevelsEnterEmailContScript : SafeEventListener
{
	public GameObject contObj;
	public tk2dTextMesh titleText;
	public tk2dUIItem uiItem;
 
	/// <summary>
	/// Defaults to visible; when false the banner is hidden whatever the level and email state.
	/// </summary>
	protected bool masterVisibility = true;
 
 
	private void Awake()
	{
		EventManager.Instance.AddListener(this, "ValueUpdateEvent");
	}
 
	protected override void HandleEvent(IEvent e)
	{
		if (e is ValueUpdateEvent)
		{
			ValueUpdateEvent ve = (ValueUpdateEvent) e;
			if (ve.type.Equals(ValueUpdateEvent.EMAIL) || ve.type.Equals(ValueUpdateEvent.MAP) || ve.type.Equals(ValueUpdateEvent.ALL))
			{
				updateCont();
			}
		}
	}
 
	protected void updateCont()
	{
		if (!masterVisibility)
		{
			Utils.ObjectActive(contObj, false);
			return;
		}
 
		// Any non-empty stored email counts as valid here; its format is not checked.
		bool isEmailValid = GameManager.Instance.Email != null && GameManager.Instance.Email.Length > 0;
 
		// show only if last level is cleared
		Constants.Level levelData = GameUtils.GetLevel(GameUtils.GetHighestLevel().id);
		// A null level lookup is treated like an uncompleted level and hides the banner.
		if (levelData != null && GameManager.Instance.IsLevelCompleted(levelData.id))
		{
			Utils.ObjectActive(contObj, true);
 
			updateCont(isEmailValid);
		}
		else
		{
			Utils.ObjectActive(contObj, false);
		}
	}
 
	protected void updateCont(bool emailValid)
	{
		// Once an email is on record the banner's UI item is disabled, so tapping it no longer
		// opens the window.
		uiItem.enabled = !emailValid;
		if (emailValid) titleText.Text = T._("More levels coming soon!");
		else titleText.Text = T._("Get notified when we release new levels!");
	}
 
	public void SetMasterVisibility(bool isVisible)
	{
		masterVisibility = isVisible;
		updateCont();
	}
 
	public void OpenEmail()
	{
		EventManager.Instance.QueueEvent(new WindowEvent("NewLevelsNotifyEmailWindow", "Show", 0, 0, 0, 0));
	}
}
 
public class NewLevelsNotifyEmailWindow : SafeEventListener
{
	public tk2dTextMesh titleText;
	public tk2dTextMesh descriptionText;
	public tk2dTextMesh buttonText;
	public tk2dUITextInput searchText;
	public tk2dTextMesh emptyDisplayText;
 
	private void Awake()
	{
		titleText.Text = T._("New Levels");
		descriptionText.Text = Sprintf.s(T._("Congratulations, you've cleared all %d levels Ocean Blast currently has! Would you like to be notified when new levels are released?"), Constants.getLEVELSList().Count);
		buttonText.Text = T._("Send!");
 
		searchText.emptyDisplayText = emptyDisplayText.Text = T._("Enter email");
 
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
					// The Facebook email is filled in first and is replaced by the stored email
					// when one exists.
					searchText.Text = InitFacebookScript.email;
					if (GameManager.Instance.Email != null && GameManager.Instance.Email.Length > 0)
					{
						searchText.Text = GameManager.Instance.Email;
					}
					searchText.SetFocus(false);
				}
			}
		}
	}
 
	public void Accept()
	{
		// Containing "@" is the only test. Text without it sends nothing and changes nothing, but
		// the window still hides.
		if(searchText.Text.Contains("@"))
		{
			ActionData action = new ActionData();
			action.action = Constants.ACTION_UPDATE_EMAIL;
			action.stringParam1 = searchText.Text;
			ConnectionManager.Instance.QueueAction(action);
			
			GameManager.Instance.Email = searchText.Text;
			EventManager.Instance.QueueEvent(new ValueUpdateEvent(ValueUpdateEvent.EMAIL));
		}
 
		EventManager.Instance.QueueEvent(new WindowEvent("NewLevelsNotifyEmailWindow", "Hide", 0, 0, 0, 0));
	}
}
