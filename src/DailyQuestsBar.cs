/*
 * Keeps the quests bar in step with the rest of the interface. Each frame it shows the daily
 * challenge icon only while no game is active and no horizontal window is open. Window events show
 * or hide the bar's prize wheel button, and CHALLENGE or ALL value updates rebuild the challenge
 * button.
 */
using UnityEngine;

public class DailyQuestsBar : SafeEventListener 
{
	public DailyChallengeButton dailyChallenge;
	public WheelButton wheelButton;
	
	protected bool isShown;
	
	void Awake()
	{
		// Starts as shown, so Start reveals the wheel button without waiting for a Show event.
		this.isShown = true;
		
		EventManager.Instance.AddListener( this, typeof( WindowEvent ).Name );
		EventManager.Instance.AddListener( this, typeof( ValueUpdateEvent ).Name );
	}
	
	/// <summary>
	/// The prize wheel button shows and hides with the bar.
	/// </summary>
	void Start()
	{
		this.wheelButton.Init();
		if( this.isShown ) this.wheelButton.Show( false );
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
					if( !this.isShown )
					{
						this.isShown = true;
					}
					this.wheelButton.Show( false );
				}
				else if( windowEvent.action.Equals( "Hide" ) )
				{
					this.isShown = false;
					this.wheelButton.Hide();
				}
			}
		}
		else if( e is ValueUpdateEvent )
		{
			ValueUpdateEvent valueEvent = (ValueUpdateEvent)e;
			
			if( valueEvent.type == ValueUpdateEvent.CHALLENGE || valueEvent.type == ValueUpdateEvent.ALL )
			{
				this.dailyChallenge.Init();
			}
		}
	}
	
	void Update()
	{
		checkIcon( null );
	}
	
	protected void checkIcon( object o )
	{
		// While the bar is hidden the icon is left as it is, neither shown nor hidden.
		if( !this.isShown ) return;
		
		bool shouldShow = !GameUtils.GameActive && GUIWindowHorizontal.WINDOWS_OPEN == 0;
		
		// showIcon and hideIcon are called only when visibility must change, not on every frame.
		if( shouldShow && !this.dailyChallenge.isVisible() )
		{
			this.dailyChallenge.showIcon();
		}
		else if( !shouldShow && this.dailyChallenge.isVisible() )
		{
			this.dailyChallenge.hideIcon();
		}
	}
	
	public void ShowDailyChallenge()
	{
		EventManager.Instance.QueueEvent( new WindowEvent( "DailyChallengeWindow", "Show", 0, 0, 0, 0 ) );
	}
}
