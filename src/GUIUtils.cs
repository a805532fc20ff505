using System;
using UnityEngine;

/// <summary>
/// UI flow shared by the windows: map and board bars, level selection, lives, the store and the
/// starter pack offer, the prize wheel clock and the app store page.
/// </summary>
public class GUIUtils {
	/// <summary>
	/// Seconds the starter pack offer runs from the first time its window opens.
	/// </summary>
	private static int STARTER_PACK_TIME = 24 * 60 * 60;

	private static string[] MAP_UI = { "LivesCoinsBar", "DailyQuestsBar" };
	private static string[] BOARD_UI = { "BoardTopBar", "PowerupsListBar" };

	static void sendAll(string[] windows, string action, bool animate) {
		foreach (string window in windows) {
			EventManager.Instance.QueueEvent(new WindowEvent(window, action, animate, 0, 0));
		}
	}

	static bool isAmazon() {
		return BuildInfo.ANDROID_VERSION == Constants.ANDROID_VERSION_AMAZON;
	}

	/// <summary>
	/// Without lives it opens the starter pack offer when there is one, or else asks friends for
	/// lives, and refuses.
	/// </summary>
	public static bool CanPlayLevel() {
		if (GameManager.Instance.Lives > 0) {
			return true;
		}
		CheckStarterPackLives();
		if (GameManager.Instance.StarterPack >= 0) {
			EventManager.Instance.QueueEvent(new WindowEvent("StarterPackWindow", "Show", 0, 0, 0, 0));
		}
		else {
			EventManager.Instance.QueueEvent(new WindowEvent("SendMessageWindow", "Show", (int)SendMessageWindow.MessageType.AskLives, 0, 0, 0));
		}
		return false;
	}

	public static void ReturnToMap() {
		EventManager.Instance.QueueEvent(new WindowEvent("BlurCamera", "Hide"));
		EventManager.Instance.QueueEvent(new WindowEvent("Map", "Show"));
		sendAll(MAP_UI, "Show", true);
		HideBoardUI();
	}

	/// <summary>
	/// Opens level selection for levelId; animate also decides whether its Close animates.
	/// </summary>
	public static void ShowSelectLevel(int levelId, bool animate, bool showMap, bool showMapUI) {
		if (showMap) {
			EventManager.Instance.QueueEvent(new WindowEvent("Map", "Show"));
		}
		if (showMapUI) {
			sendAll(MAP_UI, "Show", animate);
		}
		EventManager.Instance.QueueEvent(new WindowEvent("SelectLevel", "Show", levelId, animate ? 0 : 1, 0, 0));
	}

	public static void HideMapUI(bool animate) {
		sendAll(MAP_UI, "Hide", animate);
	}

	public static void ShowBoardUI() {
		sendAll(BOARD_UI, "Show", true);
	}

	public static void HideBoardUI() {
		sendAll(BOARD_UI, "Hide", true);
	}

	/// <summary>
	/// Leaves the stuck board for the map and offers the same level again.
	/// </summary>
	public static void RemoveBoardRetryLevel(int levelId) {
		GameUtils.GameActive = false;
		CheckStarterPackLives();
		ReturnToMap();
		AudioMgr.Instance.PlayMenu();
		ShowSelectLevel(levelId, true, true, true);
	}

	/// <summary>
	/// A player who has never bought coins gets the starter pack offer on running out of lives.
	/// StarterPack is negative without an offer, 0 for an offer whose clock has not started and
	/// otherwise the time the clock started.
	/// </summary>
	public static void CheckStarterPackLives() {
		if (GameManager.Instance.Lives <= 0 && GameManager.Instance.StarterPack < 0 && GameManager.Instance.Stats.coinsBought == 0) {
			setStarterPack(0);
		}
	}

	public static void InitStarterPack() {
		if (GameManager.Instance.StarterPack == 0) {
			setStarterPack(Utils.GetUnixTimestamp());
		}
	}

	/// <summary>
	/// The server keeps the offer's state too, so a sync does not undo it.
	/// </summary>
	static void setStarterPack(int value) {
		ActionData action = new ActionData();
		action.action = Constants.ACTION_STARTER_PACK_UPDATE;
		action.intParam1 = value;
		ConnectionManager.Instance.QueueAction(action);
		GameManager.Instance.StarterPack = value;
	}

	public static int StarterPackTimeLeft() {
		int start = GameManager.Instance.StarterPack;
		return start > 0 ? start + STARTER_PACK_TIME - Utils.GetUnixTimestamp() : STARTER_PACK_TIME;
	}

	public static void InitIaps() {
		if (isAmazon()) {
			AmazonIAPMgr.Instance.Init();
		}
		else {
			GoogleIAPMgr.Instance.Init();
		}
	}

	/// <summary>
	/// The pack is credited only when the store answers that it was paid.
	/// </summary>
	public static void PurchaseIAP(int iapItemId) {
		Constants.IapItem item = GameUtils.GetIAP(iapItemId);
		if (item == null) {
			return;
		}
		Action<bool> onDone = (paid) => {
			if (paid) {
				itemBought(item);
			}
		};
		if (isAmazon()) {
			AmazonIAPMgr.Instance.Purchase(item.googleName, onDone);
		}
		else {
			GoogleIAPMgr.Instance.Purchase(item.googleName, onDone);
		}
	}

	static void itemBought(Constants.IapItem item) {
		int coins = IsCoinsSaleActive() ? item.amountSale + item.freeSale : item.amount + item.free;
		GameManager.Instance.Coins += coins;
		if (item.type == Constants.IAP_TYPE_STARTER) {
			GameManager.Instance.Lives = GameUtils.GetMAX_LIVES();
			GameManager.Instance.StarterPack = -1;
			EventManager.Instance.QueueEvent(new ValueUpdateEvent(ValueUpdateEvent.LIVES));
		}
		// Delivered at once, so the windows still read the coins bought before this purchase (0 for
		// a first purchase) when they report it.
		EventManager.Instance.TriggerEvent(new IAPUpdateEvent(IAPUpdateEvent.ITEM_BOUGHT, item.id));
		GameManager.Instance.Stats.coinsBought += coins;
		GameManager.Instance.UpdateStats();
		EventManager.Instance.QueueEvent(new ValueUpdateEvent(ValueUpdateEvent.COINS));
	}

	/// <summary>
	/// No coin sale is ever scheduled: neither the server parameters nor the item table carry one.
	/// </summary>
	public static bool IsCoinsSaleActive() {
		return false;
	}

	/// <summary>
	/// The wheel is on once the server has sent its items.
	/// </summary>
	public static bool IsWheelEnabled() {
		GameDataWheel wheel = GameManager.Instance.Wheel;
		return wheel != null && wheel.items.Count > 0;
	}

	public static bool IsWheelAvailable() {
		return TimeLeftToWheel() < 0;
	}

	/// <summary>
	/// Seconds until the next spin; negative once the wait is over.
	/// </summary>
	public static int TimeLeftToWheel() {
		return MobilePrefs.Instance.LastWheelTime + ConnectionManager.Instance.ServerParams.WheelDelayTime - Utils.GetUnixTimestamp();
	}

	/// <summary>
	/// Wins since the game started, for the rate dialog.
	/// </summary>
	static int levelsWonSession = 0;

	/// <summary>
	/// Back on the map after a won level: the push notifications question once the player reaches its
	/// level (asked again at each newly reached level until accepted), else the rate dialog from its
	/// level after enough wins this session, until it is answered, else the social window (friends to
	/// invite, or the Facebook connect offer) from its level, at most once in its interval.
	/// </summary>
	public static void LevelWonPopups(int levelId) {
		levelsWonSession++;
		SyncServerParameters sp = ConnectionManager.Instance.ServerParams;
		int highest = GameManager.Instance.GetHighestUnlockedLevelId();
		if (MobilePrefs.Instance.PushPopupEnabled && highest >= sp.NotificationsAskLevel && highest > MobilePrefs.Instance.LastPushPopup) {
			MobilePrefs.Instance.LastPushPopup = highest;
			EventManager.Instance.QueueEvent(new WindowEvent("PushNotificationsWindow", "Show"));
		}
		else if (MobilePrefs.Instance.RatePopupEnabled && levelId >= sp.ShowRateFromLevel && levelsWonSession >= sp.ShowRateLevelsWonSession) {
			EventManager.Instance.QueueEvent(new WindowEvent("ModalRateDialog", "Show"));
		}
		else if (highest >= sp.OpenSocialWindowFromLevel && Utils.GetUnixTimestamp() - MobilePrefs.Instance.LastSocialPopup >= sp.OpenSocialWindowMinTime) {
			MobilePrefs.Instance.LastSocialPopup = Utils.GetUnixTimestamp();
			EventManager.Instance.QueueEvent(new WindowEvent("SendMessageWindow", "Show", (int)SendMessageWindow.MessageType.Invite));
		}
	}

	public static void OpenAppStoreRate() {
		Application.OpenURL(storeUrl());
	}

	public static void OpenAppStoreUpdate() {
		Application.OpenURL(storeUrl());
	}

	static string storeUrl() {
		return (isAmazon() ? "amzn://apps/android?p=" : "market://details?id=") + Config.PACKAGE_NAME;
	}
}
