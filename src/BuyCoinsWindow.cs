/*
 * Shop window that lists the coin packs. It listens for window events addressed to its own object
 * name and for purchase-store updates. A Show event records its category as the referrer,
 * initialises the store and refreshes the packs, and later state-change events refresh them again
 * without touching the referrer. A refresh checks the Amazon or Google store depending on the
 * build, then either reveals the pack list with store prices or moves it aside behind a loading
 * message. Bought coin packs are reported to analytics with that referrer.
 */
using System;
using UnityEngine;


public class BuyCoinsWindow : SafeEventListener 
{
	// Public members
	public tk2dTextMesh buyCoinsTitle;
	public BuyCoinsItem[] items;
	public tk2dTextMesh iapsLoadingText;
	public GameObject giftCont;
	public tk2dTextMesh giftText;
	public tk2dUIScrollableArea scrollArea;
	public GameObject scrollAreaMasks;
	public GameObject giftIcon;
	
	// Protected members
	protected string referrer = string.Empty;
	
	// Methods
	void Awake()
	{
		this.buyCoinsTitle.Text = T._("Buy Coins");
		this.iapsLoadingText.Text = T._("Loading, please wait...");
		this.giftText.Text = T._("Starter Pack!");
		
		EventManager.Instance.AddListener(this,"WindowEvent");
		EventManager.Instance.AddListener(this,"IAPUpdateEvent");
	}
	
	protected override void HandleEvent (IEvent e)
	{
		if (e is WindowEvent) {
			WindowEvent evt = (WindowEvent)e;
			if(evt.name.Equals(this.name))
			{
				if(evt.action.Equals("Show"))
				{
					// The Show event's category is kept as the referrer, passed to every pack and
					// to purchase analytics.
					this.referrer = evt.category;
					GUIUtils.InitIaps();
					this.updateItems(this.referrer);
				}
			}
		}
		else if (e is IAPUpdateEvent) {
			IAPUpdateEvent evt = (IAPUpdateEvent)e;
			
			if (evt.type == IAPUpdateEvent.STATE_CHANGED)
			{
				this.updateItems();
			} else if (evt.type == IAPUpdateEvent.ITEM_BOUGHT) {				
				this.itemBought(evt.id);
			}
		}
	}
	
	protected void itemBought(int itemId)
	{
		Constants.IapItem item = GameUtils.GetIAP(itemId);
		if (item == null || item.type != Constants.IAP_TYPE_COINS)
			return;
		
		// A player counts as first-time paying when the stats show no coins bought yet.
		bool firstTimePaying = GameManager.Instance.Stats.coinsBought == 0;
		AnalyticsManager.Instance.IAPBought(itemId, this.referrer, GameUtils.ActiveGameId, firstTimePaying, GameManager.Instance.Coins);
	}

	protected void setIapsCont(bool isEnabled)
	{
		if (isEnabled) 
		{
			// When the list is disabled, the scroll area is parked far to the side at x 100000
			// rather than deactivated; enabling it puts it back at x 0.
			Utils.SetObjectLocalX( this.scrollArea.gameObject, 0);
			Utils.ObjectActive( this.iapsLoadingText.gameObject, false);
			
			Utils.ObjectActive(this.giftCont.gameObject, GameManager.Instance.StarterPack >= 0);
			
			if (GameManager.Instance.StarterPack >= 0)
			{
				GiftIconAnimator.Animate(this.giftIcon);
			} 
			else
			{
				GiftIconAnimator.Stop(this.giftIcon);
				
				// With no starter pack on offer, the masks are dropped and the visible length is
				// set 100 beyond the content length.
				Utils.ObjectActive(this.scrollAreaMasks, false);
				this.scrollArea.VisibleAreaLength = this.scrollArea.ContentLength + 100.0f;
			}
			
		}
		else
		{
			Utils.SetObjectLocalX (this.scrollArea.gameObject, 100000.0f);
			Utils.ObjectActive( this.iapsLoadingText.gameObject, true);

			Utils.ObjectActive(this.giftCont.gameObject, false);
		}
	}
	
	private void updateItems(string referrer = null)
	{
		// Only a call with a referrer, the Show path, retags the packs; the state-change path
		// passes null and leaves their referrers as they were.
		if (referrer !=null)
		{
			foreach (BuyCoinsItem c in this.items)
			{
				c.referrer = referrer;
			}
		}
		
		if (BuildInfo.ANDROID_VERSION == Constants.ANDROID_VERSION_AMAZON)
		{
			if (AmazonIAPMgr.Instance.IsEnabled() && AmazonIAPMgr.Instance.IsLoaded())
			{
				setIapsCont(true);
				
				// Init items
				foreach (BuyCoinsItem c in this.items)
				{
					c.Init(GameUtils.GetIAPCost (c.itemId) );
				}
				
			}
			else
			{
				setIapsCont(false);
			}
		}
		else
		{
			if (GoogleIAPMgr.Instance.IsEnabled() && GoogleIAPMgr.Instance.IsLoaded())
			{
				setIapsCont(true);
				
				// Init items
				foreach (BuyCoinsItem c in this.items)
				{
					c.Init(GameUtils.GetIAPCost (c.itemId) );
				}
				
			}
			else
			{
				setIapsCont(false);
			}
		}
	}
	
	public void GetGift()
	{
		EventManager.Instance.QueueEvent(new WindowEvent("StarterPackWindow", "Show", 0,0,0,0));		
	}				
	
	/// <summary>
	/// The shop button of the lives and coins bar.
	/// </summary>
	public void ShowWindow()
	{
		EventManager.Instance.QueueEvent(new WindowEvent("BuyCoinsWindow", "Show", "map", null));
	}
	
	/// <summary>
	/// Free coins for a video; the shop stays open beneath.
	/// </summary>
	public void FreeCoins()
	{
		EventManager.Instance.QueueEvent(new WindowEvent("EarnGiftsWindow", "Show", "shop", null));
	}
}
