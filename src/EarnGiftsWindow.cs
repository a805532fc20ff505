/*
 * Offers coins for watching a rewarded video. Show stores the event category, requests a video and
 * animates the watch panel. Pressing watch either plays the video or, when none is ready, requests
 * one and shows a notice in place of the button. A completed video credits the coins locally and
 * on the server, swaps in a pulsing gift panel and requests the next video. Hide stops every queue
 * and tween the window started.
 */
using UnityEngine;

public class EarnGiftsWindow : SafeEventListener
{
	public tk2dTextMesh titleText;
	public tk2dTextMesh descriptionText;
	public tk2dTextMesh buttonText;
	public tk2dTextMesh noAdsAvailableText;
	
	public GameObject watchButton;
	public GameObject raysBg;
	public GameObject contentsWatch;
	public GameObject[] giftObjs;
	public GameObject contentsGift;
	public GameObject contentsGiftHolder;
	
	protected string referrer = string.Empty;
	/// <summary>
	/// Panels are hidden by moving them to this far offset, not by deactivating them.
	/// </summary>
	private Vector3 offScreen = new Vector3( 0, -10000, 0 );
	/// <summary>
	/// Coins credited for each watched video.
	/// </summary>
	private const int GIFT_COINS = 20;
	
	void Awake()
	{
		this.titleText.Text = T._( "Free Coins" );
		this.descriptionText.Text = Sprintf.s( T._( "Watch a video and get %d coins!" ), GIFT_COINS );
		this.buttonText.Text = T._( "Watch Video" );
		this.noAdsAvailableText.Text = T._( "Sorry, no video is available at the moment. Please try again later!" );
		
		EventManager.Instance.AddListener( this, typeof( WindowEvent ).Name );
	}
	
	void Start()
	{
	}
	
	public void WatchVideo()
	{
		// Resets to the watch panel first, which also turns the button back on and hides the
		// no-video notice before availability is checked.
		this.initCont( false );
		
		if( !AdsMgr.Instance.IsRewardedVideoAvailable() )
		{
			// Requests a video so that a later press may find one; the return keeps the button
			// hidden until initCont runs again.
			AdsMgr.Instance.InitRewardedVideo();
			Utils.ObjectActive( this.watchButton, false );
			Utils.ObjectActive( this.noAdsAvailableText.gameObject, true );
			return;
		}
		
		Utils.DebugLog( "Show rewarded video" );
		AdsMgr.Instance.ShowRewardedVideo( this.onRewardedVideoComplete );
	}
	
	/// <summary>
	/// Only a video watched to the end credits the gift, and the next video is asked for.
	/// </summary>
	protected void onRewardedVideoComplete( bool wasSuccessful )
	{
		if( wasSuccessful )
		{
			// The server credits its coins too, so a sync does not undo them.
			ActionData action = new ActionData();
			action.action = Constants.ACTION_EARN_GIFT_COINS;
			ConnectionManager.Instance.QueueAction( action );
			GameManager.Instance.Coins += GIFT_COINS;
			EventManager.Instance.QueueEvent( new ValueUpdateEvent( ValueUpdateEvent.COINS ) );
			// Switches to the gift panel only after the coins have been credited and the value
			// update queued.
			this.initCont( true, Constants.REWARD_COINS, GIFT_COINS );
			
			AdsMgr.Instance.InitRewardedVideo();
		}
	}
	
	protected void initCont( bool isGift, int giftId = 0, int giftParam = 0 )
	{
		float raysPeriod = 15.0f;
		
		// Stopping the existing queue and tweens first keeps repeated calls from stacking a second
		// rotation on the rays.
		pQueue.Stop( this.raysBg );
		pTween.Stop( this.raysBg );
		
		pQueue raysQueue = pQueue.AddQueue( this.raysBg );
		// A linear turn from 0 to 360 degrees over 15 seconds.
		raysQueue.AddTween( this.raysBg, pTweenParams.BuildF( 0, 360, raysPeriod, pEasing.EaseType.linear, "raysRotationZ", null, false ), raysPeriod );
		
		Utils.ObjectActive( this.watchButton, true );
		Utils.ObjectActive( this.noAdsAvailableText.gameObject, false );
		
		pQueue.Stop( this.contentsGiftHolder );
		pTween.Stop( this.contentsGiftHolder );
		
		pQueue queue;
		
		if( isGift )
		{
			this.contentsWatch.transform.localPosition = this.offScreen;
			this.contentsGift.transform.localPosition = Vector3.zero;
			
			this.contentsGiftHolder.transform.localScale = Vector3.one;
			queue = pQueue.AddQueue( this.contentsGiftHolder );
			
			float duration = 1.0f;
			float scale1 = 0.97f;
			float scale2 = 1.03f;
			// Scale tweens to 1.03 and back to 0.97, one second each way, for a gentle pulse.
			queue.AddTween( this.contentsGiftHolder, pTweenParams.BuildF( scale1, scale2, duration, pEasing.EaseType.easeInOutSine, "ptuLocalScale", null, false ), duration );
			queue.AddTween( this.contentsGiftHolder, pTweenParams.BuildF( scale2, scale1, duration, pEasing.EaseType.easeInOutSine, "ptuLocalScale", null, false ), duration );
		}
		else
		{
			this.contentsWatch.transform.localPosition = Vector3.zero;
			this.contentsGift.transform.localPosition = this.offScreen;
			
			foreach( GameObject giftObj in this.giftObjs )
			{
				pQueue.Stop( giftObj );
				pTween.Stop( giftObj );
				
				// Each gift gets its own random period of 1.5 to 3 seconds and bobs between a
				// random y of -5 to -7 and +5 to +7, so the gifts float out of step.
				float duration = Utils.GetRandomFloat( 1.5f, 3.0f );
				float posY1 = -Utils.GetRandomFloat( 5f, 7f );
				float posY2 = Utils.GetRandomFloat( 5f, 7f );
				
				queue = pQueue.AddQueue( giftObj );
				queue.AddTween( giftObj, pTweenParams.BuildF( posY1, posY2, duration, pEasing.EaseType.easeInOutSine, "ptuLocalPositionY", null, false ), duration );
				queue.AddTween( giftObj, pTweenParams.BuildF( posY2, posY1, duration, pEasing.EaseType.easeInOutSine, "ptuLocalPositionY", null, false ), duration );
			}	
		}
	}
	
	private void removeContent()
	{
		pQueue.Stop( this.raysBg );
		pTween.Stop( this.raysBg );
		
		foreach( GameObject giftObj in this.giftObjs )
		{	
			pQueue.Stop( giftObj );
			pTween.Stop( giftObj );
		}
		
		pQueue.Stop( this.contentsGiftHolder );
		pTween.Stop( this.contentsGiftHolder );
	}

#region implemented abstract members of SafeEventListener

	protected override void HandleEvent (IEvent e)
	{
		WindowEvent windowEvent = (WindowEvent)e;
		
		if( windowEvent.name.Equals( this.name ) )
		{
			if( windowEvent.action.Equals( "Show" ) )
			{
				this.referrer = windowEvent.category;
				// A video is requested as the window opens, so one may be ready by the time watch
				// is pressed.
				AdsMgr.Instance.InitRewardedVideo();
				this.initCont( false );
			}
			else if( windowEvent.action.Equals( "Hide" ) )
			{
				this.removeContent();
			}
		}
	}

#endregion
}
