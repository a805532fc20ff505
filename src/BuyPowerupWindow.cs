/*
 * Dialog for buying one powerup with in-game coins. A Show event addressed to this object carries
 * the powerup id. The window forces the lives-and-coins bar on, hides the board top bar and builds
 * the display with a spinning background and, for multi-unit packs, a pulsing amount badge. Buy
 * spends coins when the balance covers the cost and otherwise opens the coin shop. Close restores
 * both bars and stops the animations shortly after.
 */
using System;
using UnityEngine;

public class BuyPowerupWindow : SafeEventListener 
{
	public tk2dTextMesh titleText;
	public GameObject powerupCont;
	public tk2dTextMesh detailsText;
	public tk2dTextMesh buyText;
	public tk2dTextMesh buyCost;
	public tk2dBaseSprite amountSprite;
	public tk2dTextMesh amountText;
	public tk2dSprite powerupBg;
	public ParticleSystem powerupPS;

	// Protected fields
	protected int powerupId;
	/// <summary>
	/// True when the lives-and-coins bar was hidden at Show, so Close hides it again.
	/// </summary>
	protected bool hideLivesCoins;
	
	void Awake()
	{
		// Init member variables
		this.buyText.Text = T._("Buy");

		EventManager.Instance.AddListener(this,"WindowEvent");
	}

	protected override void HandleEvent (IEvent e)
	{
			WindowEvent evt = (WindowEvent)e;
			if(evt.name.Equals(this.name))
			{
				if(evt.action.Equals("Show"))
				{
					this.powerupId = evt.param;
					// The bar reports its visibility through this callback, which records whether
					// it was hidden and then queues a Show for it.
					EventManager.Instance.TriggerEvent( new WindowEvent("LivesCoinsBar", "IsShown", delegate(object obj) {
						
							bool isLivesCoinsBarShown = (bool) obj;
							
							this.hideLivesCoins = !isLivesCoinsBarShown;
							
							EventManager.Instance.QueueEvent( new WindowEvent("LivesCoinsBar", "Show", 0,0,0,0));
						}));
					
					EventManager.Instance.QueueEvent( new WindowEvent("BoardTopBar", "Hide", 0,0,0,0));
					
					this.updateCont();
					
					GUITutorialCont.Instance.OnWindowOpen( this.name, this.powerupId );
				}
			}
	}

	protected void updateCont()
	{
		// Earlier powerup models are removed first so repeated Shows do not stack them.
		Utils.DestroyChildren(this.powerupCont);

		GameObject powerup = (GameObject)GameObject.Instantiate (Resources.Load ( GameUtils.GetBigPowerup(this.powerupId) ) );
		powerup.transform.parent = this.powerupCont.transform;
		powerup.transform.localPosition = new Vector3(0,0,-100);
		
		// Scale defaults to 1.2; fishhooks use 1.0 and the two turns powerups 1.4, applied to all
		// three axes.
		float scale = 1.2f;
		if (this.powerupId == Constants.POWERUP_FISHHOOKS)
		{
			scale = 1.0f;
		} else if (this.powerupId == Constants.POWERUP_TURNS5 || this.powerupId == Constants.POWERUP_TURNS3_BOOSTER)
		{
			scale = 1.4f;
		}
		powerup.transform.localScale = new Vector3(scale,scale,scale);

		if (this.powerupId == Constants.POWERUP_FISHHOOKS)
		{
			powerup.transform.localScale = Vector3.one;
		}
		
		Constants.PowerupItem powerupDef = GameUtils.GetPowerup(this.powerupId);
		
		this.titleText.Text = GameUtils.GetPowerupName(this.powerupId);
		this.detailsText.Text = GameUtils.GetPowerupDetails (this.powerupId);
		this.amountText.Text = Sprintf.s ("x%d", powerupDef.buyAmount);
		
		this.buyCost.Text = Sprintf.s ("%d", powerupDef.cost);

		
		// Do animation
		float ANIM_DURATION_ROTATION = 10.0f;	
		// Stopping first keeps a reopen from adding a second rotation; the new queue turns the
		// background from 0 to 360 degrees over 10 seconds.
		pQueue.Stop(this.powerupBg.gameObject);
		pTween.Stop(this.powerupBg.gameObject);
		
		pQueue queue = pQueue.AddQueue(this.powerupBg.gameObject, true);
		queue.AddTween( this.powerupBg.gameObject, pTweenParams.BuildF( 0.0f, 360.0f, ANIM_DURATION_ROTATION, pEasing.EaseType.linear, "ptuLocalRotationZ"), ANIM_DURATION_ROTATION);
		
		
		// The badge shows only when a purchase gives more than one unit, and its queue grows it
		// from 1.0 to 1.1 and back, 0.8 seconds each way.
		Utils.ObjectActive (this.amountSprite.gameObject, powerupDef.buyAmount > 1);
		if (powerupDef.buyAmount > 1)
		{		
			// Do animation
			float ANIM_DURATION_SCALE = 0.8f;	
			pQueue.Stop(this.amountSprite.gameObject);
			pTween.Stop(this.amountSprite.gameObject);	
			
			queue = pQueue.AddQueue(this.amountSprite.gameObject, true);
			queue.AddTween( this.amountSprite.gameObject, pTweenParams.BuildF( 1.0f, 1.1f, ANIM_DURATION_SCALE, pEasing.EaseType.easeInOutSine, "ptuLocalScale"), ANIM_DURATION_SCALE);
			queue.AddTween( this.amountSprite.gameObject, pTweenParams.BuildF( 1.1f, 1.0f, ANIM_DURATION_SCALE, pEasing.EaseType.easeInOutSine, "ptuLocalScale"), ANIM_DURATION_SCALE);
		}
		
		this.powerupPS.Play ();
		this.powerupPS.enableEmission = true;
	}
		
	public void Buy()
	{
		Utils.DebugLog("BuyPowerupWindow.Buy()");
		Constants.PowerupItem powerup = GameUtils.GetPowerup(this.powerupId);
		if (GameManager.Instance.Coins >= powerup.cost)
		{
			Utils.DebugLog ("DONE");
			// Send to server that player has bought the powerup
			ActionData action = new ActionData();
			action.action = Constants.ACTION_POWERUP_BOUGHT;
			action.intParam1 = this.powerupId;
			
			ConnectionManager.Instance.QueueAction(action);
			
			// The owned count grows by the pack size, e.g. 2 owned plus a buyAmount of 3 gives 5.
			PowerupData owned = GameManager.Instance.GetPowerup(this.powerupId);
			owned.amount += powerup.buyAmount;
			GameManager.Instance.UpdatePowerup(owned);
			// Sub coins
			GameManager.Instance.Coins -= powerup.cost;
			
			AudioMgr.Instance.PlaySound("gui_coins",1);
			
			// analytics
			AnalyticsManager.Instance.CoinsSpent( Sprintf.s("powerup%d", powerup.id), powerup.cost );
			AnalyticsManager.Instance.PowerupBought( powerup.nameInternal, GameUtils.ActiveGameId );
			
			EventManager.Instance.QueueEvent( new ValueUpdateEvent( ValueUpdateEvent.POWERUPS, true, 0,0) );
			EventManager.Instance.QueueEvent( new ValueUpdateEvent( ValueUpdateEvent.COINS, true, 0,0) );
			EventManager.Instance.QueueEvent( new WindowEvent("SelectLevel", "Call", false, powerupId, 0) );
			EventManager.Instance.QueueEvent( new WindowEvent("PowerupsListBar", "Call", false, powerupId, 0) );
			
			this.Close();
			
		}
		else
		{
			// Too few coins opens the shop with a callback that retries Buy only if the balance
			// now covers the cost, so a callback run without a purchase changes nothing.
			EventManager.Instance.QueueEvent( new WindowEvent("BuyCoinsWindow", "Show", "powerup", delegate(object obj) {
				if (GameManager.Instance.Coins >= powerup.cost)
				{
					this.Buy ();
				}
			}));
		}
	}
	
	protected void disableAll(object o)
	{
		pQueue.Stop(this.powerupBg.gameObject);
		pTween.Stop(this.powerupBg.gameObject);
		
		pQueue.Stop(this.amountSprite.gameObject);
		pTween.Stop(this.amountSprite.gameObject);
		
		// Stop particles
		this.powerupPS.Stop ();
		this.powerupPS.enableEmission = false;
		this.powerupPS.Clear ();
	}
	
	public void Close()
	{	
		// Animations and particles stop 0.3 seconds later, while the hide and show events are
		// queued at once.
		ThreadsafeTimer.Add(this.gameObject).Later(0.3f, this.disableAll);
		
		if(this.hideLivesCoins)
			EventManager.Instance.QueueEvent( new WindowEvent("LivesCoinsBar", "Hide", 0,0,0,0));		
		EventManager.Instance.QueueEvent( new WindowEvent("BuyPowerupWindow", "Hide", 0,0,0,0));
		EventManager.Instance.QueueEvent( new WindowEvent("BoardTopBar", "Show", 0,0,0,0));

	}
}
