using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Friends and messages on the first start against the server stand-in with a seed: Facebook connected
// from the messages window, friends' scores on the select-level window, lives and asks accepted, lives
// sent, and the social window after a won level.
[Collection("Player state")]
public class FriendsTests : GameTest
{
	const string Seed = "{\"facebook\":{\"id\":\"fb100\",\"firstName\":\"Pat\",\"lastName\":\"Doe\",\"invitable\":[\"Dee Moss\"]},"
		+ "\"friends\":[{\"userId\":501,\"name\":\"Ann Lee\",\"fbUid\":\"fb501\",\"levels\":[{\"id\":101,\"stars\":3,\"score\":5200}]},"
		+ "{\"userId\":502,\"name\":\"Bob Ray\",\"fbUid\":\"fb502\",\"levels\":[{\"id\":101,\"stars\":1,\"score\":2100}]},"
		+ "{\"userId\":503,\"name\":\"Cy Park\",\"fbUid\":\"fb503\",\"levels\":[{\"id\":102,\"stars\":1,\"score\":900}]}],"
		+ "\"messages\":[{\"from\":501,\"type\":1},{\"from\":502,\"type\":1},{\"from\":503,\"type\":2}],"
		+ "\"serverParams\":{\"openSocialWindowFromLevel\":[102]}}";
	const string FirstMessage = "MessagesWindow/scrollableArea/contentContainer/MessageItem(Clone)/";

	// The first start up to the tutorial board; the player opens the messages and connects Facebook there.
	public FriendsTests() : base(Seed)
	{
		Prime31.FacebookCombo.SetProfile(server.FacebookId, server.FacebookFirstName, server.FacebookLastName, "", server.FacebookInvitable);
		TestGame.Start(Prefs);

		TestGame.Click("LivesCoinsBar/Messages");
		TestGame.Click("MessagesWindow/noMessagesCont/ConnectFacebook");
		TestGame.RunUntil(() => GameManager.Instance.Messages.Count == 3, 10);
	}

	static T[] Rows<T>(string window)
	{
		return EngineHost.Find(window + "/scrollableArea/contentContainer").GetComponentsInChildren<T>();
	}

	// Waits until the server's actions have all been answered, then for its friends list.
	static void RefreshFriends()
	{
		TestGame.RunUntil(() => MobilePrefs.Instance.LocalHistory.Count == 0, 10);
		List<FriendData> before = GameManager.Instance.Friends;
		ConnectionManager.Instance.RefreshMessages();
		TestGame.RunUntil(() => GameManager.Instance.Friends != before, 5);
	}

	[Fact]
	public void ConnectLinksTheProfileAndShowsFriendsScores()
	{
		Assert.Equal("Success", TestGame.Text("FacebookConnectDialog/titleText"));
		TestGame.Click("FacebookConnectDialog/OK");
		Assert.False(TestGame.Shown("FacebookConnectDialog"));
		Assert.Equal("fb100", GameManager.Instance.Fbuid);
		int coins = GameData.Default().coins + Constants.FACEBOOK_CONNECT_COINS;
		Assert.Equal(coins, GameManager.Instance.Coins);
		Assert.Equal("fb100", Json.Deserializer.SafeString(TestGame.ServerData(server), "fbuid", ""));

		// The session outlives the run: in a new run, the plug-in given the profile afresh, the friends'
		// scores are shown.
		Prime31.FacebookCombo.SetProfile(null, null, null, null);
		Prime31.FacebookCombo.SetProfile(server.FacebookId, server.FacebookFirstName, server.FacebookLastName, "", server.FacebookInvitable);
		TestGame.Start(Prefs);
		Assert.True(InitFacebookScript.IsFacebookEnabled());
		GUIUtils.ShowSelectLevel(101, true, false, false);
		EngineHost.RunFrames(30);
		Assert.Equal(new[] { "Ann 5 200", "Bob 2 100", "Pat 0", "Cy 0" }, Rows<FacebookFriendItem>("FacebookFriends").Select(r => r.nameText.Text + " " + r.scoreText.Text));
	}

	[Fact]
	public void AcceptedLivesRiseUpToTheMaximumHereAndOnTheServer()
	{
		Assert.Equal(new[] { "Ann just gave you a life!", "Bob just gave you a life!", "Cy is asking for a life!" }, Rows<MessageItem>("MessagesWindow").Select(r => r.mainText.Text));
		int max = GameUtils.GetMAX_LIVES();
		TestGame.Click(FirstMessage + "buttonCont");
		Assert.Equal(max, GameManager.Instance.Lives);

		// A level started spends a life, and Bob's life brings it back.
		GUIUtils.ShowSelectLevel(101, true, false, false);
		EngineHost.RunFrames(30);
		TestGame.Click("SelectLevel/Play", 300);
		Assert.Equal(max - 1, GameManager.Instance.Lives);
		TestGame.Click(FirstMessage + "buttonCont");
		Assert.Equal(max, GameManager.Instance.Lives);
		Assert.Single(Rows<MessageItem>("MessagesWindow"));
		RefreshFriends();
		Assert.Equal(max, Utils.ParseInt(TestGame.ServerData(server)["lives"]));
		Assert.Single(GameManager.Instance.Messages);
	}

	// An accepted ask is only acknowledged: the server sends the life.
	[Fact]
	public void AcceptingAnAskIsAcknowledgedAndTheServerSendsTheLife()
	{
		TestGame.Click(FirstMessage + "button2Cont");
		TestGame.Click(FirstMessage + "button2Cont");
		TestGame.Click(FirstMessage + "buttonCont");
		Assert.Equal(0, GameManager.Instance.Stats.FriendLivesSent);
		RefreshFriends();
		Assert.True(GameManager.Instance.GetFriendById(503).HasMessageValue(Constants.MESSAGE_TYPE_LIFE_SEND));
		Assert.False(GameManager.Instance.GetFriendById(501).HasMessageValue(Constants.MESSAGE_TYPE_LIFE_SEND));
	}

	[Fact]
	public void LogOutUnlinksTheProfileAndDropsItsMessages()
	{
		TestGame.Click("FacebookConnectDialog/OK");
		TestGame.Click("LivesCoinsBar/Settings");
		TestGame.Click("SettingsWindow/FacebookOn/LogOutFacebook");
		Assert.Equal("Disconnected", TestGame.Text("FacebookConnectDialog/titleText"));
		Assert.False(InitFacebookScript.IsFacebookEnabled());
		Assert.Empty(Rows<MessageItem>("MessagesWindow"));
		Assert.Empty(GameManager.Instance.Messages);
		TestGame.RunUntil(() => "".Equals(TestGame.ServerData(server)["fbuid"]), 10);
	}

	[Fact]
	public void SendLivesLeavesOutFriendsSentToday()
	{
		// Ann, first on the select-level window, gets a life from her row.
		GUIUtils.ShowSelectLevel(101, true, false, false);
		EngineHost.RunFrames(30);
		TestGame.Click("FacebookFriends/scrollableArea/contentContainer/FacebookFriendItem(Clone)/lifeSprite");

		// With the messages declined, the messages window offers to send lives.
		for (int i = 0; i < 3; i++) TestGame.Click(FirstMessage + "button2Cont");
		TestGame.Click("MessagesWindow/noMessagesCont/SendLives");
		Assert.Equal(new[] { "Bob", "Cy" }, Rows<SendMessageItem>("SendMessageWindow").Select(r => r.Name));
		TestGame.Click("SendMessageWindow/messagesCont/Send");
		Assert.False(TestGame.Shown("SendMessageWindow"));
		Assert.Equal(3, GameManager.Instance.Stats.FriendLivesSent);
		RefreshFriends();
		Assert.All(GameManager.Instance.Friends, f => Assert.True(f.HasMessageValue(Constants.MESSAGE_TYPE_LIFE_SEND)));
	}

	[Fact]
	public void SocialWindowOpensFromItsLevelOnceInItsInterval()
	{
		for (int i = 0; i < 2; i++) {
			TestGame.Win(101);
			Assert.Equal(i == 0, TestGame.Shown("SendMessageWindow"));
			if (i == 0) {
				Assert.Equal(new[] { "Dee Moss" }, Rows<SendMessageItem>("SendMessageWindow").Select(r => r.Name));
				TestGame.Click("SendMessageWindow/messagesCont/Send");
			}
		}
	}
}
