using UnityEngine;
using Xunit;

// The game's ConnectionManager (through HttpManager and WWW) against the server stand-in on 127.0.0.1:
// the offline action queue, a sync keeping a spend, and a paid pack kept by the next start's sync.
[Collection("Player state")]
public class ServerSyncTests : GameTest
{
	// A first start of the mobile game on empty PlayerPrefs, with the server running.
	public ServerSyncTests()
	{
		StartGame();
	}

	// A start as InitScript.Start does it, on the saved PlayerPrefs.
	void StartGame()
	{
		TestGame.Restore(Prefs);
		ConnectionManager.Instance.Synchronize();
	}

	[Fact]
	public void OfflineActionReachesServerAtNextSync()
	{
		TestGame.RunUntil(() => ConnectionManager.Instance.IsSynchronized, 5);
		Config.APP_URL = "http://127.0.0.1:1/";

		// What BuyPowerupWindow.Buy does.
		Constants.PowerupItem bomb = GameUtils.GetPowerup(Constants.POWERUP_BOMB);
		ActionData action = new ActionData();
		action.action = Constants.ACTION_POWERUP_BOUGHT;
		action.intParam1 = Constants.POWERUP_BOMB;
		long id = ConnectionManager.Instance.QueueAction(action);
		PowerupData p = GameManager.Instance.GetPowerup(Constants.POWERUP_BOMB);
		p.amount += bomb.buyAmount;
		GameManager.Instance.UpdatePowerup(p);
		GameManager.Instance.Coins -= bomb.cost;

		// The send fails, the manager falls back to syncing, and the action stays in the history.
		TestGame.RunUntil(() => !ConnectionManager.Instance.IsSynchronized, 10);
		EngineHost.RunFrames(60 * 40);
		Assert.False(ConnectionManager.Instance.IsSynchronized);
		Assert.Contains(MobilePrefs.Instance.LocalHistory, a => a.id == id);
		Assert.Equal(GameData.Default().coins, Utils.ParseInt(TestGame.ServerData(server)["coins"]));

		Config.APP_URL = server.Url;
		TestGame.RunUntil(() => ConnectionManager.Instance.IsSynchronized, 40);
		Assert.Empty(MobilePrefs.Instance.LocalHistory);
		Assert.Equal(GameData.Default().coins - bomb.cost, Utils.ParseInt(TestGame.ServerData(server)["coins"]));
		Assert.Equal(GameData.Default().coins - bomb.cost, GameManager.Instance.Coins);
		Assert.Equal(bomb.buyAmount, GameManager.Instance.GetPowerup(Constants.POWERUP_BOMB).amount);
	}

	[Fact]
	public void SyncAfterSpendKeepsSpend()
	{
		TestGame.RunUntil(() => ConnectionManager.Instance.IsSynchronized, 5);

		// What NoPossibleTurnsWindow does for coins: one spend goes out through actions.php, the
		// next is still queued when a full sync starts.
		for (int i = 0; i < 2; i++) {
			ActionData action = new ActionData();
			action.action = Constants.ACTION_UNSTUCK_LEVEL_COINS;
			ConnectionManager.Instance.QueueAction(action);
			GameManager.Instance.Coins -= Constants.UNSTUCK_LEVEL_COINS;
			if (i == 0) {
				TestGame.RunUntil(() => MobilePrefs.Instance.LocalHistory.Count == 0, 10);
			}
		}
		Assert.Single(MobilePrefs.Instance.LocalHistory);
		ConnectionManager.Instance.Synchronize();
		TestGame.RunUntil(() => ConnectionManager.Instance.IsSynchronized, 5);

		int coins = GameData.Default().coins - 2 * Constants.UNSTUCK_LEVEL_COINS;
		Assert.Empty(MobilePrefs.Instance.LocalHistory);
		Assert.Equal(coins, GameManager.Instance.Coins);
		Assert.Equal(coins, Utils.ParseInt(TestGame.ServerData(server)["coins"]));
	}

	[Fact]
	public void PaidPackSurvivesTheNextStartsSync()
	{
		EngineHost.LoadScene("map2");
		TestGame.RunUntil(() => ConnectionManager.Instance.IsSynchronized, 5);
		Constants.IapItem pack = GameUtils.GetIAP(3);
		GoogleIAPMgr.Instance.answerPaid = true;
		GUIUtils.PurchaseIAP(pack.id);
		int coins = GameData.Default().coins + pack.amount + pack.free;
		Assert.Equal(coins, GameManager.Instance.Coins);

		// Quit at once: the next start's sync brings the shop's report to the server, whose copy it loads.
		StartGame();
		TestGame.RunUntil(() => ConnectionManager.Instance.IsSynchronized, 5);
		Assert.Equal(coins, GameManager.Instance.Coins);
		Assert.Equal(coins, Utils.ParseInt(TestGame.ServerData(server)["coins"]));
	}

}
