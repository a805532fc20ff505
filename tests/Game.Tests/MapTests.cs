using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The map of a returning player on the real scene tables against the server stand-in: tutorial done,
// section 1 completed with 9 stars (section 2 needs 12), level 104's fishie not yet rescued; three
// friends who play, once the player links Facebook.
[Collection("Player state")]
public class MapTests : GameTest, IEventListener
{
	const string Played = ",\"levels\":[{\"id\":101,\"stars\":1,\"score\":900}]}";
	const string Seed = "{\"facebook\":{\"id\":\"fb100\",\"firstName\":\"Pat\",\"lastName\":\"Doe\"},\"friends\":["
		+ "{\"userId\":501,\"name\":\"Ann Lee\",\"fbUid\":\"fb501\"" + Played + ",{\"userId\":502,\"name\":\"Bob Ray\",\"fbUid\":\"fb502\"" + Played
		+ ",{\"userId\":503,\"name\":\"Cy Park\",\"fbUid\":\"fb503\"" + Played + "]}";
	readonly List<WindowEvent> shown = new List<WindowEvent>();

	public MapTests() : base(Seed)
	{
		GameData d = GameData.Default();
		d.tutorials.Add(Constants.FIRST_LEVEL);
		int[] stars = { 3, 2, 1, 1, 1, 1 };
		for (int i = 0; i < stars.Length; i++) d.levels.Add(new LevelData(101 + i, stars[i], 1000, 1));
		TestGame.Start(Prefs, d);
		EventManager.Instance.AddListener(this, "WindowEvent");
	}

	void IEventListener.HandleEvent(IEvent e)
	{
		if (((WindowEvent)e).action == "Show") shown.Add((WindowEvent)e);
	}

	// The window a click on the marker opens, or null.
	WindowEvent Click(string marker)
	{
		shown.Clear();
		EngineHost.Click("Map/Level" + marker);
		EngineHost.RunFrames(2);
		return shown.Find(e => e.name != "FacebookFriends");
	}

	[Fact]
	public void OpenLevelShowsStarsAndOpensSelectLevel()
	{
		string screen = EngineHost.Screen();
		Assert.Contains("Level102/MapLevel(Clone)/mainCont/star2 (0, 0) sprite: map_star", screen);
		Assert.DoesNotContain("Level102/MapLevel(Clone)/mainCont/star3 (0, 0) sprite", screen);

		WindowEvent e = Click("102/MapLevel(Clone)");
		Assert.Equal(("SelectLevel", 102), (e.name, e.param));
		Assert.Null(Click("202/MapLevel(Clone)"));
	}

	[Fact]
	public void RescueRewardAndCoinUnlockAgreeWithServer()
	{
		WindowEvent e = Click("104/MapRescue(Clone)");
		Assert.Equal(("MapRescueWindow", Constants.REWARD_COINS, 10, 104), (e.name, e.param, e.param2, e.param4));
		EngineHost.Click("MapRescueWindow/OnButton");
		EngineHost.RunFrames(2);
		Assert.Equal("SelectLevel", Click("104/MapLevel(Clone)").name);

		Assert.Equal("UnlockWindow", Click("201/MapLevel(Clone)").name);
		EngineHost.Click("UnlockWindow/UnlockCoins");
		int coins = GameData.Default().coins + 10 - Constants.UNLOCK_SECTION_COINS;
		Assert.Equal(coins, GameManager.Instance.Coins);
		Assert.Equal("SelectLevel", Click("201/MapLevel(Clone)").name);

		TestGame.RunUntil(() => ((List<object>)TestGame.ServerData(server)["unlockedSections"]).Count > 0, 10);
		Assert.Equal((long)coins, Convert.ToInt64(TestGame.ServerData(server)["coins"]));
		Assert.Equal(new long[] { 104 }, ((List<object>)TestGame.ServerData(server)["mapRescueLevels"]).Select(Convert.ToInt64));
	}

	// Stars won up to the section's 12 open it; 11 do not.
	[Fact]
	public void SectionOpensWithItsStars()
	{
		TestGame.Open(103, 60);
		TestGame.Win(103);
		Assert.Equal(11, GameManager.Instance.GetAllStars());
		Assert.Equal("UnlockWindow", Click("201/MapLevel(Clone)").name);
		TestGame.Win(104);
		Assert.Equal("SelectLevel", Click("201/MapLevel(Clone)").name);
	}

	// Asked from the unlock window, the three friends' help opens the section.
	[Fact]
	public void SectionOpensWithThreeFriendsHelp()
	{
		Prime31.FacebookCombo.SetProfile(server.FacebookId, server.FacebookFirstName, server.FacebookLastName, "");
		TestGame.Click("LivesCoinsBar/Messages");
		TestGame.Click("MessagesWindow/noMessagesCont/ConnectFacebook");
		TestGame.Click("FacebookConnectDialog/OK");
		TestGame.RunUntil(() => GameManager.Instance.Friends.Count == 3, 10);

		Assert.Equal("UnlockWindow", Click("201/MapLevel(Clone)").name);
		TestGame.Click("UnlockWindow/AskFriends");
		TestGame.Click("SendMessageWindow/messagesCont/Send");
		TestGame.RunUntil(() => MobilePrefs.Instance.LocalHistory.Count == 0, 10);
		ConnectionManager.Instance.RefreshMessages();
		TestGame.RunUntil(() => GameManager.Instance.GetNextSectionToUnlock() == null, 10);
		Assert.Equal("SelectLevel", Click("201/MapLevel(Clone)").name);
	}

	// The server draws the reward after each rescue; the one it answered is the next rescue's after a
	// restart, and the two sides credit the same.
	[Fact]
	public void NextRescueRewardIsTheServersAfterARestart()
	{
		GameData d = GameData.Default();
		d.tutorials.Add(Constants.FIRST_LEVEL);
		foreach (int id in new[] { 101, 102, 103, 104, 105, 106, 201, 202, 203 }) d.levels.Add(new LevelData(id, 3, 1000, 1));
		d.unlockedSections.Add(2);
		// A new player on a prefs file of its own, with levels 101-203 won.
		TestGame.Start(Prefs + "2", d);
		EngineHost.Click("Map/Level104/MapRescue(Clone)");
		EngineHost.RunFrames(2);
		EngineHost.Click("MapRescueWindow/OnButton");
		TestGame.RunUntil(() => MobilePrefs.Instance.LocalHistory.Count == 0, 10);
		(int, int) next = (GameManager.Instance.MapRescueRewardType, GameManager.Instance.MapRescueRewardParam);

		TestGame.Start(Prefs + "2");
		Assert.Equal(next, (GameManager.Instance.MapRescueRewardType, GameManager.Instance.MapRescueRewardParam));
		EngineHost.Click("Map/Level204/MapRescue(Clone)");
		EngineHost.RunFrames(2);
		EngineHost.Click("MapRescueWindow/OnButton");
		TestGame.RunUntil(() => MobilePrefs.Instance.LocalHistory.Count == 0, 10);
		Dictionary<string, object> server = TestGame.ServerData(this.server);
		Assert.Equal((long)GameManager.Instance.Coins, Convert.ToInt64(server["coins"]));
		Assert.Equal(GameManager.Instance.GetSyncData().powerups.Sum(x => (long)x.amount),
			((List<object>)server["powerups"]).Sum(x => Convert.ToInt64(((Dictionary<string, object>)x)["amount"])));
	}

	// The link back and lost again before the connected badge has gone: the connecting badge stays.
	[Fact]
	public void ConnectingBadgeStaysWhenTheLinkDropsAgain()
	{
		Transform badge = EngineHost.Find("ConnectionState/cont").transform;
		foreach (int state in new[] { ConnectionStateEvent.STATE_CONNECTING, ConnectionStateEvent.STATE_CONNECTED, ConnectionStateEvent.STATE_CONNECTING }) {
			EventManager.Instance.TriggerEvent(new ConnectionStateEvent(state));
			EngineHost.RunFrames(30);
		}
		EngineHost.RunFrames(120);
		Assert.Equal(1f, badge.localScale.x, 3);
	}
}
