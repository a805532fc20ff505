/*
 * Window for unlocking the next level section by stars, by coins or with friends' help. Start sets
 * the static labels and subscribes to window and value-update events. A "Show" for this object's
 * name, or a MESSAGES or ALL value update, refreshes the star count, the coin cost and the friend
 * slots. AskFriends opens the send-message window in ask-unlock mode and hides this one.
 * UnlockCoins unlocks and charges at once when coins suffice, or otherwise opens the coin shop
 * with a retry callback.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnlockWindow : SafeEventListener {

	//-------------------------------------------------
	// Componentes
	//-------------------------------------------------
	public tk2dTextMesh titleText;
	public tk2dTextMesh subtitleText;
	public tk2dTextMesh starsText;
	public tk2dTextMesh collectStarsText;
	public tk2dTextMesh unlockCoinsText;
	public tk2dTextMesh unlockCoinsCost;
	public PlayerIconScript[] playerIcons;
	public tk2dSprite[] playerCompleteIcons;
	public tk2dTextMesh askFriendsText;
	public tk2dTextMesh[] orTexts;
	public tk2dTextMesh friendsTitleText;

	//-------------------------------------------------
	// Unity
	//-------------------------------------------------
	void Start () {
		titleText.Text = T._("Unlock");
		subtitleText.Text = T._("Unlock More Levels!");
		friendsTitleText.Text = T._("Ask your friends to help you unlock more levels. You can ask as many friends as you want!");
		unlockCoinsText.Text = T._("Unlock now!");
		askFriendsText.Text = T._("Ask Friends");
		collectStarsText.Text = T._("Collect Stars:");
		foreach(tk2dTextMesh txt in orTexts) {
			txt.Text = T._("- or -");
		}

		//Listeners
		EventManager.Instance.AddListener(this, "ValueUpdateEvent");
		EventManager.Instance.AddListener(this, "WindowEvent");
	}

	//-------------------------------------------------
	// Event Listeners
	//-------------------------------------------------
	protected override void HandleEvent(IEvent e) {
		if(e is WindowEvent) {
			WindowEvent evt = (WindowEvent)e;
			if(evt.name.Equals(name)) {
				if(evt.action.Equals("Show")) {
					initContent();
				}
			}
		}
		else if(e is ValueUpdateEvent) {
			ValueUpdateEvent evt = (ValueUpdateEvent)e;
			if(evt.type == ValueUpdateEvent.MESSAGES || evt.type == ValueUpdateEvent.ALL) {
				initContent();
			}
		}
	}

	//-------------------------------------------------
	// Funciones
	//-------------------------------------------------
	protected void initContent() {
		//BUSCAR EL SIGUIENTE NIVEL
		Constants.Section section = GameManager.Instance.GetNextSectionToUnlock();
		// When no section is left to unlock, the star counter is blanked.
		if(section == null) {
			starsText.Text = string.Empty;
		}
		else {
			// Shows collected stars over the section's requirement, for example "12 / 30".
			starsText.Text = Sprintf.s("%d / %d", GameManager.Instance.GetAllStars(), section.unlockStars);
		}
		unlockCoinsCost.Text = Sprintf.s("%d", Constants.UNLOCK_SECTION_COINS);

		List<long> friends = GameManager.Instance.SectionUnlockFriends;
		// Exactly NUM_SECTION_UNLOCK_FRIENDS slots are filled, so both icon arrays need at least
		// that many entries. Extra friends are not shown. With 3 slots and 1 friend, slot 0 shows
		// that friend with its check mark, and slots 1 and 2 show USER_UNKNOWN without it.
		for(int i = 0; i < Constants.NUM_SECTION_UNLOCK_FRIENDS; ++i) {
			if(friends.Count > i) {
				playerIcons[i].Init(friends[i], string.Empty, string.Empty);
				playerCompleteIcons[i].Enabled = true;
			}
			else {
				playerIcons[i].Init(Constants.USER_UNKNOWN, string.Empty, string.Empty);
				playerCompleteIcons[i].Enabled = false;
			}
		}
	}

	public void AskFriends() {
		AnalyticsManager.Instance.SendEvent("SectionUnlockAskFriends");

		EventManager.Instance.QueueEvent(new WindowEvent("SendMessageWindow", "Show", (int)SendMessageWindow.MessageType.AskUnlock, 0, 0, 0));
		EventManager.Instance.QueueEvent(new WindowEvent("UnlockWindow", "Hide"));
	}

	public void UnlockCoins() {
		Constants.Section section = GameManager.Instance.GetNextSectionToUnlock();
		if(section != null) {
			int cost = Constants.UNLOCK_SECTION_COINS;
			// A balance exactly equal to the cost is enough.
			if(GameManager.Instance.Coins >= cost) {
				//Action
				ActionData action = new ActionData();
				action.action = Constants.ACTION_UNLOCK_SECTION_COINS;
				// The server action is queued, and the unlock and the coin deduction are applied
				// locally at once.
				ConnectionManager.Instance.QueueAction(action);

				GameManager.Instance.UnlockSection(section.id);
				GameManager.Instance.Coins -= cost;

				AnalyticsManager.Instance.CoinsSpent("unlock_section", cost);

				//Sonido
				AudioMgr.Instance.PlaySound("gui_coins");

				AnalyticsManager.Instance.SectionUnlocked("coins");

				// A COINS update is queued so coin displays refresh.
				EventManager.Instance.QueueEvent(new ValueUpdateEvent(ValueUpdateEvent.COINS));
				EventManager.Instance.QueueEvent(new WindowEvent("UnlockWindow", "Hide"));
			}
			else {
				EventManager.Instance.QueueEvent(new WindowEvent("UnlockWindow", "Hide"));
				EventManager.Instance.QueueEvent(new WindowEvent("BuyCoinsWindow", "Show", "unlock",
					delegate(object obj) {
						// The shop callback retries only if the balance now covers the cost. The
						// retry looks up the next section again and takes the full unlock path.
						if (GameManager.Instance.Coins >= cost)
							UnlockCoins();
					}));
			}
		}
	}
}
