/*
 * Connection indicator that pops in while the game is reconnecting and briefly confirms when it is
 * connected again. It listens for connection state events and asks for the current state at Start.
 * It reacts only when isConnected changes, and since that starts true, an initial connected report
 * is ignored. While disconnected, Update hides the indicator after 20 seconds and shows it again
 * after 300 more, cycling until a connected event arrives. Showing moves the object to its screen
 * position, and hiding parks it at its off-screen start once the shrink finishes.
 */
using UnityEngine;

public class ConnectionStateScript : SafeEventListener 
{
	public ScreenPosition position;

	public float width;
	public float height;
	public GameObject cont;
	public GameObject iconObj;
	public GameObject iconInnerObj;
	public tk2dSprite stateIcon;
		
	private Vector3 originalPositionShow;
	private Vector3 finalPosition;

	private float connectingTimeLeft;
	private float connectingRetryTimeLeft;
	private float ANIM_TIME_IN = 0.5f;
	private float ANIM_TIME_OUT = 0.5f;
	
	private float CONNECTING_HIDE_TIME = 20.0f;
	private float CONNECTING_RETRY_TIME = 300.0f;
	
	private bool isShown = true;
	protected bool isConnected = true;

	
	private void Awake()
	{
		// The object is parked at 10000,10000 before both positions are taken, so
		// originalPositionShow holds this off-screen spot that hiding returns to.
		this.transform.localPosition = new Vector3(10000,10000,this.transform.localPosition.z);
		
		this.finalPosition = GUIPosition.GetPosition(this.transform, position);
		this.originalPositionShow = this.transform.localPosition;
		
		EventManager.Instance.AddListener(this,"ConnectionStateEvent");
		this.Hide(false);
	}

	private void Start()
	{
		ConnectionManager.Instance.Nop();
		
		EventManager.Instance.QueueEvent( new ConnectionStateEvent( ConnectionStateEvent.GET_STATE ) );
	}
	
	protected void showAndAnimateIcon()
	{
		pQueue.Stop(this.iconObj);
		pTween.Stop(this.iconObj);
		pQueue.Stop(this.iconInnerObj);
		pTween.Stop(this.iconInnerObj);
		
		// The outer icon bounces to full size while the inner one spins a full turn every 2
		// seconds.
		pTween.AddTween(this.iconObj, pTweenParams.BuildF( this.iconObj.transform.localScale.x, 1, 0.5f, pEasing.EaseType.easeOutBounce5, "ptuLocalScale"));
		
		pQueue queue = pQueue.AddQueue(this.iconInnerObj, true);
		float rotateTime = 2.0f;
		queue.AddTween( this.iconInnerObj, pTweenParams.BuildF( 0.0f, -360.0f, rotateTime, pEasing.EaseType.linear, "ptuLocalRotationZ"), rotateTime);
	}

	protected void hideAndDeanimateIcon()
	{
		pQueue.Stop(this.iconObj);
		pTween.Stop(this.iconObj);
		pQueue.Stop(this.iconInnerObj);
		pTween.Stop(this.iconInnerObj);
		
		pTween.AddTween(this.iconObj, pTweenParams.BuildF( this.iconObj.transform.localScale.x, 0, 0.5f, pEasing.EaseType.easeOutBounce5, "ptuLocalScale"));
	}

	protected void setStateIcon(bool isConnected)
	{
		if (isConnected) 
		{
			this.stateIcon.SetSprite("silhouette_connected");
		} 
		else
		{
			this.stateIcon.SetSprite("silhouette_connecting");
		}
	}	
	
	protected override void HandleEvent (IEvent e)
	{
		if (e is ConnectionStateEvent) 
		{
			ConnectionStateEvent connEvt = (ConnectionStateEvent)e;	
			
			if ( connEvt.type == ConnectionStateEvent.STATE_CONNECTED )
			{
				if (! this.isConnected)
				{
					hideAndDeanimateIcon();
					setStateIcon(true);
					
					if (this.isShown)
					{
						// If the indicator is already visible, the connected icon stays 1.5
						// seconds before hiding; if it was hidden, it is shown and kept for 2.5
						// seconds instead.
						pQueue queue = pQueue.AddQueue( this.gameObject, false);
						queue.AddDelay( 1.5f );
						
						queue.AddFunction(delegate () {
							this.Hide(true);
						}, 0);
					}
					else
					{
						this.Show(true);
						pQueue queue = pQueue.AddQueue( this.gameObject, false);
						queue.AddDelay( 2.5f );
										
						queue.AddFunction(delegate () {
							this.Hide(true);
						}, 0);
					}
					
					this.isConnected = true;
				}
				
			}
			else if ( connEvt.type == ConnectionStateEvent.STATE_CONNECTING )
			{
				if (this.isConnected)
				{
					Utils.DebugLog("ShowConnecting");
					showAndAnimateIcon();
					setStateIcon(false);
					
					this.Show (true);
					
					this.isConnected = false;
					
					// Starts the 20 second countdown that Update uses to hide the connecting
					// indicator.
					this.connectingTimeLeft = this.CONNECTING_HIDE_TIME;
				}
			}
		}
	}
	
	private void Update()
	{
		if (!this.isConnected)
		{
			// Two countdowns alternate: a hide when connectingTimeLeft runs out, then a show when
			// connectingRetryTimeLeft runs out, e.g. 20 s visible, 300 s hidden, 20 s visible.
			if (this.connectingTimeLeft > 0.0f)
			{
				this.connectingTimeLeft -= Time.deltaTime;
				
				// Check if we hide ourselves
				if (this.connectingTimeLeft <= 0.0f)
				{
					this.Hide( );
				
					// Next check if we should try showing again
					this.connectingRetryTimeLeft = this.CONNECTING_RETRY_TIME;
				}
			}
			else if (this.connectingRetryTimeLeft > 0.0f)
			{
				this.connectingRetryTimeLeft -= Time.deltaTime;
				
				// Check if we show again
				if (this.connectingRetryTimeLeft <= 0.0f)
				{
					this.Show( );
				
					// Back to our normal wait
					this.connectingTimeLeft = this.CONNECTING_HIDE_TIME;
				}				
			}
		}
	}
	
	public void Show(bool animate = true)
	{
		pQueue.Stop(this.gameObject);
		pTween.Stop(this.gameObject);
		pTween.Stop(this.cont);
		
		// The move into place happens even when already shown, but the scale tween runs only from
		// a hidden state, so a repeat Show keeps the current scale.
		this.transform.localPosition = this.finalPosition;
		
		if (animate)
        {
			if (! this.isShown)
	        	pTween.AddTween(this.cont, pTweenParams.BuildF( this.cont.transform.localScale.x, 1, this.ANIM_TIME_IN, pEasing.EaseType.easeOutBounce5, "ptuLocalScale"));
        }
        else
        {
            cont.transform.localScale = Vector3.one;
        }
		
		this.isShown = true;
	}
	
	public void Hide(bool animate = true)
	{
		pTween.Stop(this.gameObject);
		pTween.Stop(this.cont);
		
		if (animate)
        {
			if (this.isShown)
		        pTween.AddTween(this.cont, pTweenParams.BuildF( this.cont.transform.localScale.x, 0, this.ANIM_TIME_OUT, pEasing.EaseType.easeOutSine, "ptuLocalScale", "onHide"));
		}
        else
        {
            this.transform.localPosition = this.originalPositionShow;
            this.cont.transform.localScale = Vector3.zero;
        }
		
		this.isShown = false;
	}
	
	protected void onHide()
	{
		this.transform.localPosition = this.originalPositionShow;
	}
	
	
}
