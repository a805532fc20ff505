using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The game's ConnectionManager (through HttpManager and WWW) against the server stand-in on 127.0.0.1:
// registering a fresh player, the offline action queue, a sync keeping a spend, a server restart from its
// state file, a paid pack kept by the next start's sync, and a message refresh.
[Collection("Player state")]
public class ServerSyncTests : IDisposable
{
	const string Seed = "{\"facebook\":{\"id\":\"fb100\",\"firstName\":\"Pat\",\"lastName\":\"Doe\",\"email\":\"pat@example.com\"},"
		+ "\"friends\":[{\"userId\":501,\"name\":\"Ann Lee\",\"fbUid\":\"fb501\",\"levels\":[{\"id\":101,\"stars\":3,\"score\":5200}]},"
		+ "{\"userId\":502,\"name\":\"Bob Ray\",\"fbUid\":\"fb502\",\"levels\":[]}],"
		+ "\"messages\":[{\"from\":501,\"type\":1},{\"from\":502,\"type\":2}]}";

	readonly string dir = Path.Combine(Path.GetTempPath(), "sync-" + Path.GetRandomFileName());
	readonly GameServer.Server server;

	// A first start of the mobile game on empty PlayerPrefs, with the server running.
	public ServerSyncTests()
	{
		server = TestGame.Serve(dir, Seed, keepState: true);
		StartGame();
	}

	// A start as InitScript.Start does it, on the saved PlayerPrefs.
	void StartGame()
	{
		TestGame.ResetPlayer(Path.Combine(dir, "prefs.json"));
		GameManager.Instance.Init(GameData.Deserialize(Json.Deserialize(MobilePrefs.Instance.GameDataString)));
		ConnectionManager.Instance.Synchronize();
	}

	public void Dispose()
	{
		GoogleIAPMgr.Instance.answerPaid = false;
		EngineHost.Reset();
		server.Stop();
	}

	[Fact]
	public void FreshPlayerIsRegistered()
	{
		Assert.True(TestGame.RunUntil(() => ConnectionManager.Instance.IsSynchronized, 5));
		Assert.True(MobilePrefs.Instance.IsUserRegistered);
		Assert.Equal(new List<long> { MobilePrefs.Instance.UserId }, server.UserIds);
		Assert.Equal(MobilePrefs.Instance.UserId, GameManager.Instance.UserId);
		Assert.False(string.IsNullOrEmpty(MobilePrefs.Instance.AuthHash));
		Assert.Equal(GameData.Default().coins, GameManager.Instance.Coins);
	}

	[Fact]
	public void OfflineActionReachesServerAtNextSync()
	{
		Assert.True(TestGame.RunUntil(() => ConnectionManager.Instance.IsSynchronized, 5));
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
		Assert.True(TestGame.RunUntil(() => !ConnectionManager.Instance.IsSynchronized, 10));
		EngineHost.RunFrames(60 * 40);
		Assert.False(ConnectionManager.Instance.IsSynchronized);
		Assert.Contains(MobilePrefs.Instance.LocalHistory, a => a.id == id);
		Assert.Equal(GameData.Default().coins, Utils.ParseInt(TestGame.ServerData(server)["coins"]));

		Config.APP_URL = server.Url;
		Assert.True(TestGame.RunUntil(() => ConnectionManager.Instance.IsSynchronized, 40));
		Assert.Empty(MobilePrefs.Instance.LocalHistory);
		Assert.Equal(GameData.Default().coins - bomb.cost, Utils.ParseInt(TestGame.ServerData(server)["coins"]));
		Assert.Equal(GameData.Default().coins - bomb.cost, GameManager.Instance.Coins);
		Assert.Equal(bomb.buyAmount, GameManager.Instance.GetPowerup(Constants.POWERUP_BOMB).amount);
	}

	[Fact]
	public void SyncAfterSpendKeepsSpend()
	{
		Assert.True(TestGame.RunUntil(() => ConnectionManager.Instance.IsSynchronized, 5));

		// What NoPossibleTurnsWindow does for coins: one spend goes out through actions.php, the
		// next is still queued when a full sync starts.
		for (int i = 0; i < 2; i++) {
			ActionData action = new ActionData();
			action.action = Constants.ACTION_UNSTUCK_LEVEL_COINS;
			ConnectionManager.Instance.QueueAction(action);
			GameManager.Instance.Coins -= Constants.UNSTUCK_LEVEL_COINS;
			if (i == 0) {
				Assert.True(TestGame.RunUntil(() => MobilePrefs.Instance.LocalHistory.Count == 0, 10));
			}
		}
		Assert.Single(MobilePrefs.Instance.LocalHistory);
		ConnectionManager.Instance.Synchronize();
		Assert.True(TestGame.RunUntil(() => ConnectionManager.Instance.IsSynchronized, 5));

		int coins = GameData.Default().coins - 2 * Constants.UNSTUCK_LEVEL_COINS;
		Assert.Empty(MobilePrefs.Instance.LocalHistory);
		Assert.Equal(coins, GameManager.Instance.Coins);
		Assert.Equal(coins, Utils.ParseInt(TestGame.ServerData(server)["coins"]));
	}

	[Fact]
	public void PlayerDataSurvivesServerRestart()
	{
		Assert.True(TestGame.RunUntil(() => ConnectionManager.Instance.IsSynchronized, 5));
		ActionData action = new ActionData();
		action.action = Constants.ACTION_UNSTUCK_LEVEL_COINS;
		ConnectionManager.Instance.QueueAction(action);
		GameManager.Instance.Coins -= Constants.UNSTUCK_LEVEL_COINS;
		Assert.True(TestGame.RunUntil(() => MobilePrefs.Instance.LocalHistory.Count == 0, 10));
		string hash = MobilePrefs.Instance.AuthHash;

		// A new run of the server: the same player syncs (no new registration) and keeps the spend.
		server.Stop();
		GameServer.Server again = TestGame.Serve(dir, Seed, keepState: true);
		ConnectionManager.Instance.Synchronize();
		Assert.True(TestGame.RunUntil(() => ConnectionManager.Instance.IsSynchronized, 5));
		again.Stop();
		Assert.Equal(hash, MobilePrefs.Instance.AuthHash);
		Assert.Equal(GameData.Default().coins - Constants.UNSTUCK_LEVEL_COINS, GameManager.Instance.Coins);
		Assert.Contains("\"coins\":" + GameManager.Instance.Coins, again.PlayerData(MobilePrefs.Instance.UserId));
	}

	[Fact]
	public void PaidPackSurvivesTheNextStartsSync()
	{
		EngineHost.LoadScene("map2");
		Assert.True(TestGame.RunUntil(() => ConnectionManager.Instance.IsSynchronized, 5));
		Constants.IapItem pack = GameUtils.GetIAP(3);
		GoogleIAPMgr.Instance.answerPaid = true;
		GUIUtils.PurchaseIAP(pack.id);
		int coins = GameData.Default().coins + pack.amount + pack.free;
		Assert.Equal(coins, GameManager.Instance.Coins);

		// Quit at once: the next start's sync brings the shop's report to the server, whose copy it loads.
		StartGame();
		Assert.True(TestGame.RunUntil(() => ConnectionManager.Instance.IsSynchronized, 5));
		Assert.Equal(coins, GameManager.Instance.Coins);
		Assert.Equal(coins, Utils.ParseInt(TestGame.ServerData(server)["coins"]));
	}

	[Fact]
	public void MessageRefreshBringsSeededMessages()
	{
		Assert.True(TestGame.RunUntil(() => ConnectionManager.Instance.IsSynchronized, 5));
		Assert.Empty(GameManager.Instance.Messages);

		// What InitFacebookScript does once the Facebook log-in gives the profile.
		ActionData update = new ActionData();
		update.action = Constants.ACTION_FACEBOOK_UPDATE;
		update.stringParam1 = "fb100";
		update.stringParam2 = "Pat";
		update.stringParam3 = "Pat Doe";
		update.stringParam4 = "pat@example.com";
		ConnectionManager.Instance.SendAction(update);
		ConnectionManager.Instance.RefreshMessages();

		Assert.True(TestGame.RunUntil(() => GameManager.Instance.Messages.Count == 2, 5));
		Assert.Equal(501, GameManager.Instance.Messages[0].senderId);
		Assert.Equal(Constants.MESSAGE_TYPE_LIFE_SEND, GameManager.Instance.Messages[0].type);
		Assert.Equal("Ann", GameManager.Instance.Messages[0].senderName);
		Assert.Equal(Constants.MESSAGE_TYPE_LIFE_ASK, GameManager.Instance.Messages[1].type);
		Assert.Equal(2, GameManager.Instance.Friends.Count);
		Assert.Equal(5200, GameManager.Instance.GetFriendById(501).GetLevel(101).score);
	}
}
