using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Friends and messages on the first start against the server stand-in with a seed: Facebook connected
// from the messages window, friends' scores on the select-level window, lives and asks accepted, lives
// sent, and the social window after a won level.
[Collection("Player state")]
public class FriendsTests : IDisposable
{
	const string Seed = "{\"facebook\":{\"id\":\"fb100\",\"firstName\":\"Pat\",\"lastName\":\"Doe\",\"invitable\":[\"Dee Moss\"]},"
		+ "\"friends\":[{\"userId\":501,\"name\":\"Ann Lee\",\"fbUid\":\"fb501\",\"levels\":[{\"id\":101,\"stars\":3,\"score\":5200}]},"
		+ "{\"userId\":502,\"name\":\"Bob Ray\",\"fbUid\":\"fb502\",\"levels\":[{\"id\":101,\"stars\":1,\"score\":2100}]},"
		+ "{\"userId\":503,\"name\":\"Cy Park\",\"fbUid\":\"fb503\",\"levels\":[{\"id\":102,\"stars\":1,\"score\":900}]}],"
		+ "\"messages\":[{\"from\":501,\"type\":1},{\"from\":502,\"type\":1},{\"from\":503,\"type\":2}],"
		+ "\"serverParams\":{\"openSocialWindowFromLevel\":[102]}}";
	const string FirstMessage = "MessagesWindow/scrollableArea/contentContainer/MessageItem(Clone)/";

	readonly string dir = Path.Combine(Path.GetTempPath(), "friends-" + Path.GetRandomFileName());
	readonly GameServer.Server server;

	// The first start up to the tutorial board; the player opens the messages and connects Facebook there.
	public FriendsTests()
	{
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, "seed.json"), Seed);
		server = new GameServer.Server(Path.Combine(dir, "seed.json"));
		server.Start();
		Config.APP_URL = server.Url;
		Prime31.FacebookCombo.SetProfile(server.FacebookId, server.FacebookFirstName, server.FacebookLastName, "", server.FacebookInvitable);
		EngineHost.Reset();
		EngineHost.PrefsPath = Path.Combine(dir, "prefs.json");
		typeof(MobilePrefs).GetField("s_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		typeof(GameManager).GetField("s_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		EngineHost.LoadScene("init");
		RunUntil(() => EngineHost.Find("InitScript") == null, 20);

		Click("LivesCoinsBar/Messages");
		Click("MessagesWindow/noMessagesCont/ConnectFacebook");
		Assert.True(RunUntil(() => GameManager.Instance.Messages.Count == 3, 10));
	}

	public void Dispose()
	{
		Prime31.FacebookCombo.SetProfile(null, null, null, null);
		EngineHost.Reset();
		server.Stop();
		Directory.Delete(dir, true);
	}

	static bool RunUntil(Func<bool> done, float seconds)
	{
		for (int i = 0; i < seconds * 60 && !done(); i++) {
			EngineHost.RunFrames(1);
		}
		return done();
	}

	static void Click(string path, int frames = 30)
	{
		Assert.True(EngineHost.Click(path), path);
		EngineHost.RunFrames(frames);
	}

	static bool Shown(string window)
	{
		return EngineHost.Find(window).transform.position.x == GUIManager.Instance.VirtualWidth / 2;
	}

	static T[] Rows<T>(string window)
	{
		return EngineHost.Find(window + "/scrollableArea/contentContainer").GetComponentsInChildren<T>();
	}

	// Waits until the server's actions have all been answered, then for its friends list.
	static void RefreshFriends()
	{
		Assert.True(RunUntil(() => MobilePrefs.Instance.LocalHistory.Count == 0, 10));
		List<FriendData> before = GameManager.Instance.Friends;
		ConnectionManager.Instance.RefreshMessages();
		Assert.True(RunUntil(() => GameManager.Instance.Friends != before, 5));
	}

	[Fact]
	public void ConnectLinksTheProfileAndShowsFriendsScores()
	{
		Assert.Equal("Success", EngineHost.Find("FacebookConnectDialog/titleText").GetComponent<tk2dTextMesh>().Text);
		Click("FacebookConnectDialog/OK");
		Assert.False(Shown("FacebookConnectDialog"));
		Assert.Equal("fb100", GameManager.Instance.Fbuid);
		int coins = GameData.Default().coins + Constants.FACEBOOK_CONNECT_COINS;
		Assert.Equal(coins, GameManager.Instance.Coins);
		Assert.Equal("fb100", Json.Deserializer.SafeString((Dictionary<string, object>)Json.Deserialize(server.PlayerData(GameManager.Instance.UserId)), "fbuid", ""));

		GUIUtils.ShowSelectLevel(101, true, false, false);
		EngineHost.RunFrames(30);
		Assert.Equal(new[] { "Ann 5 200", "Bob 2 100", "Pat 0", "Cy 0" }, Rows<FacebookFriendItem>("FacebookFriends").Select(r => r.nameText.Text + " " + r.scoreText.Text));
	}

	[Fact]
	public void AcceptedLivesRiseUpToTheMaximumHereAndOnTheServer()
	{
		Assert.Equal(new[] { "Ann just gave you a life!", "Bob just gave you a life!", "Cy is asking for a life!" }, Rows<MessageItem>("MessagesWindow").Select(r => r.mainText.Text));
		int max = GameUtils.GetMAX_LIVES();
		Click(FirstMessage + "buttonCont");
		Assert.Equal(max, GameManager.Instance.Lives);

		// A level started spends a life, and Bob's life brings it back.
		GUIUtils.ShowSelectLevel(101, true, false, false);
		EngineHost.RunFrames(30);
		Click("SelectLevel/Play", 300);
		Assert.Equal(max - 1, GameManager.Instance.Lives);
		Click(FirstMessage + "buttonCont");
		Assert.Equal(max, GameManager.Instance.Lives);
		Assert.Single(Rows<MessageItem>("MessagesWindow"));
		RefreshFriends();
		Assert.Equal(max, Utils.ParseInt(((Dictionary<string, object>)Json.Deserialize(server.PlayerData(GameManager.Instance.UserId)))["lives"]));
		Assert.Single(GameManager.Instance.Messages);
	}

	[Fact]
	public void AcceptingAnAskSendsALifeBack()
	{
		Click(FirstMessage + "button2Cont");
		Click(FirstMessage + "button2Cont");
		Assert.Equal(0, GameManager.Instance.Stats.FriendLivesSent);
		Click(FirstMessage + "buttonCont");
		Assert.Equal(1, GameManager.Instance.Stats.FriendLivesSent);
		RefreshFriends();
		Assert.True(GameManager.Instance.GetFriendById(503).HasMessageValue(Constants.MESSAGE_TYPE_LIFE_SEND));
		Assert.False(GameManager.Instance.GetFriendById(501).HasMessageValue(Constants.MESSAGE_TYPE_LIFE_SEND));
	}

	[Fact]
	public void SendLivesLeavesOutFriendsSentToday()
	{
		// Ann, first on the select-level window, gets a life from her row.
		GUIUtils.ShowSelectLevel(101, true, false, false);
		EngineHost.RunFrames(30);
		Click("FacebookFriends/scrollableArea/contentContainer/FacebookFriendItem(Clone)/lifeSprite");

		// With the messages declined, the messages window offers to send lives.
		for (int i = 0; i < 3; i++) Click(FirstMessage + "button2Cont");
		Click("MessagesWindow/noMessagesCont/SendLives");
		Assert.Equal(new[] { "Bob", "Cy" }, Rows<SendMessageItem>("SendMessageWindow").Select(r => r.Name));
		Click("SendMessageWindow/messagesCont/Send");
		Assert.False(Shown("SendMessageWindow"));
		Assert.Equal(3, GameManager.Instance.Stats.FriendLivesSent);
		RefreshFriends();
		Assert.All(GameManager.Instance.Friends, f => Assert.True(f.HasMessageValue(Constants.MESSAGE_TYPE_LIFE_SEND)));
	}

	[Fact]
	public void SocialWindowOpensFromItsLevelOnceInItsInterval()
	{
		for (int i = 0; i < 2; i++) {
			WindowEvent show = new WindowEvent("LevelDone", "Show");
			show.obj = new LevelDoneWindowScript.LevelDoneInfo { levelId = 101, score = 1000, stars = 3 };
			EventManager.Instance.QueueEvent(show);
			EngineHost.RunFrames(30);
			Click("NormalGame/LevelDone/Continue");
			Assert.Equal(i == 0, Shown("SendMessageWindow"));
			if (i == 0) {
				Assert.Equal(new[] { "Dee Moss" }, Rows<SendMessageItem>("SendMessageWindow").Select(r => r.Name));
				Click("SendMessageWindow/messagesCont/Send");
			}
		}
	}
}
