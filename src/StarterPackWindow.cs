/*
 * Runs a starter-pack offer window. Awake fills the fixed localized labels and subscribes to
 * window and purchase events. A "Show" window event carrying this object's name requests store
 * setup, refreshes the price, restarts the heart pulse animations and sets isShown. While isShown
 * is set, Update rewrites the countdown every frame, and "Hide" clears the flag. Store state
 * changes refresh the price text, and a completed purchase of a starter-type item is reported to
 * analytics.
 */
using UnityEngine;
using com.alnenor.iap;
using P31RestKit;

public class StarterPackWindow : SafeEventListener {

	//-------------------------------------------------
	// Componentes
	//-------------------------------------------------
	public tk2dTextMesh titleText;
	public tk2dTextMesh subtitleText;
	public tk2dTextMesh buyText;
	public tk2dSprite[] heartSprites;
	public tk2dTextMesh offText;
	public tk2dTextMesh livesText;
	public tk2dTextMesh coinsText;
	public tk2dTextMesh timeLeftText;

	//-------------------------------------------------
	// Variables
	//-------------------------------------------------
	protected bool isShown;

	//-------------------------------------------------
	// Unity
	//-------------------------------------------------
	void Awake () {
		titleText.Text = T._("Starter Pack");
		buyText.Text = T._("Get Now");
		// The discount is the fixed number 80 put into the localized pattern, and "%%" gives a
		// literal percent sign, so English reads "80% off".
		offText.Text = Sprintf.s(T._("%d%% off"), 80);
		livesText.Text = T._("Full Lives");
		// The coin amount is read from the starter pack's IAP entry only here in Awake and is not
		// refreshed when the window is shown again.
		coinsText.Text = Sprintf.s(T._("%d Coins"), GameUtils.GetIAP(Constants.IAP_ITEM_STARTER_PACK).amount);

		//Listeners
		EventManager.Instance.AddListener(this, "WindowEvent");
		EventManager.Instance.AddListener(this, "IAPUpdateEvent");
	}

	protected override void HandleEvent(IEvent e) {
		if(e is WindowEvent) {
			WindowEvent evt = (WindowEvent)e;
			// Events are matched on the GameObject name, so this object must be named exactly as
			// the senders name the window.
			if(evt.name.Equals(name)) {
				if(evt.action.Equals("Show")) {
					// Store setup is requested before initCont, because initCont reads the price
					// through updatePrice.
					GUIUtils.InitIaps();
					initCont();
					isShown = true;

				}
				else if(evt.action.Equals("Hide")) {
					isShown = false;
				}
			}
		}
		else if(e is IAPUpdateEvent) {
			IAPUpdateEvent evt = (IAPUpdateEvent)e;
			if(evt.type == IAPUpdateEvent.STATE_CHANGED) {
				updatePrice();
			}
			else if(evt.type == IAPUpdateEvent.ITEM_BOUGHT) {
				itemBought(evt.id);
			}
		}
	}

	void Update() {
		if(isShown) {
			int timeLeft = GUIUtils.StarterPackTimeLeft();
			// A remaining time of zero or below shows a fixed "Ending soon!" instead of a
			// formatted countdown.
			if(timeLeft <= 0) {
				timeLeftText.Text = T._("Ending soon!");
			}
			else {
				timeLeftText.Text = Sprintf.s(T._("Ends in %s"), Utils.FormatTimeLeft(timeLeft));
			}
		}
	}

	protected void itemBought(int itemId) {
		Constants.IapItem item = GameUtils.GetIAP(itemId);
		// Bought events for unknown ids or for items that are not of the starter type are not
		// reported here.
		if(item == null || item.type != Constants.IAP_TYPE_STARTER) {
			return;
		}

		// Counts as a first purchase when the stats show no coins bought so far.
		bool firstPurchase = (GameManager.Instance.Stats.coinsBought == 0);

		AnalyticsManager.Instance.IAPBought(itemId, "starter_pack", GameUtils.ActiveGameId, firstPurchase);
	}


	//-------------------------------------------------
	// Funciones
	//-------------------------------------------------
	protected void hideCont() {
		// Stops both the queue and any loose tween on every heart, leaving each at whatever scale
		// it had reached.
		foreach(tk2dSprite heart in heartSprites) {
			pQueue.Stop(heart.gameObject);
			pTween.Stop(heart.gameObject);
		}
	}

	protected void updatePrice() {
		subtitleText.Text = Sprintf.s(T._("Now Only %s!"), GameUtils.GetIAPCost(Constants.IAP_ITEM_STARTER_PACK));
	}

	protected void initCont() {
		updatePrice();

		//InitStarterPack
		GUIUtils.InitStarterPack();

		//Animacion de los corazones
		foreach(tk2dSprite heart in heartSprites) {

			// Old queues and tweens are stopped first, so showing the window again does not stack
			// a second pulse on the same heart.
			pQueue.Stop(heart.gameObject);
			pTween.Stop(heart.gameObject);

			pQueue queue = pQueue.AddQueue(heart.gameObject, true);
			// Each pulse grows the heart from 0.9 to full scale in 0.3 s, then eases it back to
			// 0.9 in 0.8 s, a beat of 1.1 s.
			queue.AddTween(heart.gameObject, pTweenParams.BuildF(0.9f, 1, 0.3f, pEasing.EaseType.easeInOutSine, "ptuLocalScale"),	0.3f);
			queue.AddTween(heart.gameObject, pTweenParams.BuildF(1, 0.9f, 0.8f, pEasing.EaseType.easeOutSine, "ptuLocalScale"),	0.8f);
		}
	}

	public void Buy() {
		// Queues a Hide for the window named "StarterPackWindow" before the purchase flow starts.
		EventManager.Instance.QueueEvent(new WindowEvent("StarterPackWindow", "Hide"));
		GUIUtils.PurchaseIAP(Constants.IAP_ITEM_STARTER_PACK);
	}
}
