/*
 * Points the player to a store update for new levels. A tappable banner and a window both open the
 * update page through GUIUtils.OpenAppStoreUpdate in their Refresh methods.
 */
using UnityEngine;
 
public class NewLevelsAvailableContScript : MonoBehaviour
{
	public tk2dTextMesh titleText;
 
	private void Awake()
	{
		titleText.Text = T._("Tap to update and get new levels!");
	}
 
	public void Refresh()
	{
		GUIUtils.OpenAppStoreUpdate();
	}
}
 
public class NewLevelsAvailableWindow : SafeEventListener
{
	public tk2dTextMesh titleText;
	public tk2dTextMesh descriptionText;
	public tk2dTextMesh buttonText;
 
	private void Awake()
	{
		titleText.Text = T._("New Levels");
		descriptionText.Text = T._("New levels are waiting for you!\nUpdate the game to get them.");
		buttonText.Text = T._("Update");
 
		EventManager.Instance.AddListener(this, "WindowEvent");
	}
 
	/// <summary>
	/// Only the name check runs on Show, since all of the window's text is set once in Awake.
	/// </summary>
	protected override void HandleEvent(IEvent e)
	{
		if(e is WindowEvent)
		{
			WindowEvent we = (WindowEvent) e;
			if(we.name.Equals(name))
			{
				if(we.action.Equals("Show"))
				{
					// nothing here
				}
			}
		}
	}
 
	public void Refresh()
	{
		GUIUtils.OpenAppStoreUpdate();
	}
}
