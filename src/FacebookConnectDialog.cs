/*
 * Shows the result of a Facebook connect attempt. A Show event for this object passes its category
 * to initCont, which picks the animation, the icon, the title and the message from it.
 */
using UnityEngine;

public class FacebookConnectDialog : SafeEventListener
{
	public tk2dTextMesh titleText;
	public tk2dTextMesh mainText;
	public tk2dTextMesh buttonText;
	public tk2dSprite refreshIcon;
	
	public pAnimator animator;
	
	void Awake()
	{
		this.buttonText.Text = T._("OK");
		
		EventManager.Instance.AddListener( this, typeof( WindowEvent ).Name );
	}
	
	protected override void HandleEvent( IEvent e )
	{
		if( e is WindowEvent )
		{
			WindowEvent windowEvent = (WindowEvent)e;
			
			if( windowEvent.name.Equals( this.name ) )
			{
				if( windowEvent.action.Equals( "Show" ) )
				{
					Utils.DebugLog( this.name +".Show" );
					
					this.initCont( windowEvent.category );
				}
			}
		}
	}
	
	protected void initCont( string type )
	{
		// Only Connected gets the Default pose and the OK icon; every other category, unknown ones
		// included, gets the Crying pose and the cancel icon.
		if( type.Equals( "Connected" ) )
		{
			this.animator.Play( "Default", 0, false );
			this.refreshIcon.SetSprite( "button_ok" );
		}
		else
		{
			this.animator.Play( "Crying", 0, false );
			this.refreshIcon.SetSprite( "button_cancel" );
		}
		
		// A category other than these three leaves the title and message as a previous show set
		// them.
		if( type.Equals( "Connected" ) )
		{
			this.titleText.Text = T._("Success");
			this.mainText.Text = T._("Successfully connected to Facebook! The game will now sync on all of your Facebook-connected devices.");
		}
		else if( type.Equals( "Disconnected" ) )
		{
			this.titleText.Text = T._("Disconnected");
			this.mainText.Text = T._("Disconnected from Facebook");
		}
		else if( type.Equals( "NotRegistered" ) )
		{
			this.titleText.Text = T._("Not Synchronized");
			this.mainText.Text = T._("Your game isn't synced with our server yet. Please go online and wait a few minutes before trying to connect Ocean Blast to Facebook.");
		}
	}
}
