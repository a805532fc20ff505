/*
 * Runs the daily challenge popup. A Show event addressed to this object fills three rows from the
 * game manager's challenge and starts the challenge timer the first time it opens. It also turns
 * on the claim button when the challenge is complete but unclaimed. While isActive is set, Update
 * redraws the remaining time each frame. Claiming marks the challenge done, notifies listeners and
 * the server, and swaps the task list for a congratulations message; pressing the button again
 * after that queues a Hide for the window.
 */
using UnityEngine;

public class DailyChallengeWindow : SafeEventListener
{
	public tk2dTextMesh titleText;
	public tk2dTextMesh subtitleText;
	public tk2dTextMesh timeLeftText;
	public DailyChallengeItemScript item1;
	public DailyChallengeItemScript item2;
	public DailyChallengeItemScript item3;
	public GameObject giftIcon;
	public RewardContScript rewardCont;
	public GameObject mainButton;
	public tk2dTextMesh mainButtonText;
	public GameObject challengeCont;
	public tk2dTextMesh congratulationsText;
	
	/// <summary>
	/// Set while the countdown should tick; it is cleared on Hide and when the challenge is ready
	/// to claim, which leaves the time text blank.
	/// </summary>
	protected bool isActive;
	
	void Start()
	{
		this.titleText.Text = T._("Daily Challenge");
		this.subtitleText.Text = T._("Complete the tasks below to get a reward!");
		this.congratulationsText.Text = T._("Congratulations!");
		
		// Only WindowEvent is registered, and HandleEvent acts on Show and Hide only when the
		// event name equals this object's name.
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
					this.initContent();
				}
				else if( windowEvent.action.Equals( "Hide" ) )
				{
					this.removeContent();
				}
			}
		}
	}
	
	protected void removeContent()
	{
		this.isActive = false;
	}
	
	protected void initContent()
	{
		// Restores full scale, since claiming a reward tweens this container down to zero.
		this.challengeCont.transform.localScale = Vector3.one;
		
		Utils.ObjectActive( this.congratulationsText.gameObject, false );
		
		this.mainButtonText.Text = T._("Get it!");
		
		GiftIconAnimator.Animate( this.giftIcon );
		
		if( GameManager.Instance.Challenge != null )
		{
			GameDataDailyChallenge data = GameManager.Instance.Challenge;
			
			if( data.item1 != null )
			{
				this.item1.Init( data.item1.type, data.item1.paramType, data.item1.paramProgress, data.item1.progress );
			}
			else
			{
				// A missing item is still passed through Init, with zeros, so its row is reset on
				// every show.
				this.item1.Init( 0, 0, 0, 0 );
			}
			
			if( data.item2 != null )
			{
				this.item2.Init( data.item2.type, data.item2.paramType, data.item2.paramProgress, data.item2.progress );
			}
			else
			{
				this.item2.Init( 0, 0, 0, 0 );
			}
			
			if( data.item3 != null )
			{
				this.item3.Init( data.item3.type, data.item3.paramType, data.item3.paramProgress, data.item3.progress );
			}
			else
			{
				this.item3.Init( 0, 0, 0, 0 );
			}
		}
		else
		{
			this.item1.Init( 0, 0, 0, 0 );
			this.item2.Init( 0, 0, 0, 0 );
			this.item3.Init( 0, 0, 0, 0 );
		}
		
		// The claim button stays hidden unless the completion check below turns it back on.
		Utils.ObjectActive( this.mainButton, false );
		
		// The first show of a challenge that is not running starts it. validTo becomes now plus
		// DAILY_CHALLENGE_LENGTH, the server is sent the init action, and a CHALLENGE value update
		// lets listeners such as the quests bar rebuild.
		if( GameManager.Instance.Challenge != null && !GameManager.Instance.Challenge.isRunning )
		{
			GameManager.Instance.Challenge.isRunning = true;
			GameManager.Instance.Challenge.validTo = Utils.GetUnixTimestamp() + Constants.DAILY_CHALLENGE_LENGTH;
			GameManager.Instance.UpdateDailyChallenge();
			
			ActionData action = new ActionData();
			action.action = Constants.ACTION_INIT_DAILY_CHALLENGE;
			ConnectionManager.Instance.QueueAction( action );
			
			EventManager.Instance.QueueEvent( new ValueUpdateEvent( ValueUpdateEvent.CHALLENGE, true ) );
		}
		
		this.isActive = true;
		
		// A complete but unclaimed challenge shows the button and clears isActive, so Update stops
		// writing the countdown.
		if( GameManager.Instance.Challenge != null && GameManager.Instance.Challenge.isRunning && !GameManager.Instance.Challenge.isDone && GameManager.Instance.Challenge.IsComplete() )
		{
			Utils.ObjectActive( this.mainButton, true );
			
			this.timeLeftText.Text = string.Empty;
			
			this.isActive = false;
		}
		
		// Hides any reward left on screen from a previous claim.
		this.rewardCont.Hide();
	}
	
	void Update()
	{
		if( this.isActive )
		{
			int unixTimestamp = Utils.GetUnixTimestamp();
			
			// Time shows only while the challenge runs, is unclaimed and has not expired; e.g.
			// validTo 1000 at time 400 gives 600 seconds, shown as hours, minutes and seconds.
			if( GameManager.Instance.Challenge != null && GameManager.Instance.Challenge.isRunning && !GameManager.Instance.Challenge.isDone && GameManager.Instance.Challenge.validTo > unixTimestamp )
			{
				int timeLeft = GameManager.Instance.Challenge.validTo - unixTimestamp;
				
				this.timeLeftText.Text = Utils.FormatTimeLeftHMS( timeLeft );
			}
			else
			{
				this.timeLeftText.Text = string.Empty;
			}
		}
	}
	
	public void GetReward()
	{
		// The button also closes the window: once the challenge is done and the button reads
		// Thanks!, a press only queues a Hide.
		if( GameManager.Instance.Challenge.isDone )
		{
			EventManager.Instance.QueueEvent( new WindowEvent( "DailyChallengeWindow", "Hide", 0, 0, 0, 0 ) );
		}
		else
		{
			this.rewardCont.ShowReward( GameManager.Instance.Challenge.rewardType, GameManager.Instance.Challenge.rewardParam, false );
			
			// Setting isDone here sends the next press to the hide branch; UpdateDailyChallenge is
			// then given the changed state.
			GameManager.Instance.Challenge.isDone = true;
			GameManager.Instance.UpdateDailyChallenge();
			
			GiftIconAnimator.Stop( this.giftIcon );
			
			// The task list shrinks to zero over 0.3 seconds while the congratulations text grows
			// from zero over the same time.
			pTween.AddTween( this.challengeCont, pTweenParams.BuildF( 1, 0, 0.3f, pEasing.EaseType.linear, "ptuLocalScale", null, false ) );
			
			Utils.ObjectActive( this.congratulationsText.gameObject, true );
			this.congratulationsText.transform.localScale = Vector3.zero;
			pTween.AddTween( this.congratulationsText.gameObject, pTweenParams.BuildF( 0, 1, 0.3f, pEasing.EaseType.easeOutSine, "ptuLocalScale", null, false ) );
			
			this.mainButtonText.Text = T._("Thanks!");
			
			EventManager.Instance.QueueEvent( new ValueUpdateEvent( ValueUpdateEvent.CHALLENGE, true ) );
			
			ActionData action = new ActionData();
			action.action = Constants.ACTION_FINISH_DAILY_CHALLENGE;
			ConnectionManager.Instance.QueueAction( action );
			
			// Calculate hours left
			int hoursLeft = Mathf.Max( ( GameManager.Instance.Challenge.validTo - Utils.GetUnixTimestamp() ) / 3600, 0 );
			// The analytics call gets whole hours left: 5400 seconds gives 1, and an expired
			// challenge gives 0 because of the Max floor.
			AnalyticsManager.Instance.ChallengeDone( hoursLeft );
		}
	}
}
