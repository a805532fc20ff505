using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The starts on the real scene tables against the server stand-in: the mobile start, where a new
// player registers, the map loads and the first level's tutorial board follows, and where a server
// announcing more levels than the game has opens the new-levels window once; the web start, where the
// page hands over the server's answer for a player linked to Facebook.
[Collection("Player state")]
public class StartTests : GameTest
{
	const string Seed = "{\"facebook\":{\"id\":\"fb100\",\"firstName\":\"Pat\",\"lastName\":\"Doe\"},"
		+ "\"friends\":[{\"userId\":501,\"name\":\"Ann Lee\",\"fbUid\":\"fb501\"}],\"highestLevelId\":301}";

	public StartTests() : base(Seed)
	{
	}

	[Fact]
	public void MobileStartRegistersAndLoadsTheMap()
	{
		TestGame.Start(Prefs);

		Assert.Null(EngineHost.Find("InitScript"));
		long userId = Assert.Single(server.UserIds);
		Assert.True(MobilePrefs.Instance.IsUserRegistered);
		Assert.Equal(userId, GameManager.Instance.UserId);
		Assert.NotEmpty(MobilePrefs.Instance.AuthHash);
		foreach (string name in new[] { "Map", "LivesCoinsBar", "SelectLevel", "Transition", "NormalGame" })
			Assert.NotNull(EngineHost.Find(name));
		Assert.Equal(Constants.FIRST_LEVEL, NormalBoardInit.LEVEL);
	}

	[Fact]
	public void MoreLevelsOnTheServerOpenTheNewLevelsWindowOnce()
	{
		for (int start = 0; start < 2; start++) {
			TestGame.Start(Prefs);
			EngineHost.RunFrames(30);
			Assert.Equal(start == 0, TestGame.Shown("NewLevelsAvailable"));
		}
		Assert.Equal(301, MobilePrefs.Instance.HighestLevelId);
	}

	// Until the page's data holds a player, the start waits for it.
	[Fact]
	public void WebStartLoadsThePagesPlayerWithItsFriends()
	{
		TestGame.ResetPlayer(Prefs);
		EngineHost.Platform = RuntimePlatform.WindowsWebPlayer;
		try {
			EngineHost.LoadScene("initDesktop");
			FlashManager.Instance.SetParams(new Dictionary<string, object> { { "GAME_DATA", "{}" }, { "LANGUAGE", "en" } });
			EngineHost.RunFrames(120);
			Assert.Null(EngineHost.Find("Map"));

			FlashManager.Instance.SetParams(new Dictionary<string, object> { { "GAME_DATA", server.WebGameData() }, { "LANGUAGE", "en" } });
			TestGame.RunUntil(() => EngineHost.Find("InitDesktopScript") == null, 20);
		}
		finally {
			EngineHost.Platform = RuntimePlatform.Android;
		}
		Assert.NotNull(EngineHost.Find("Map"));
		Assert.Equal(Assert.Single(server.UserIds), GameManager.Instance.UserId);
		Assert.Equal("fb100", GameManager.Instance.Fbuid);
		Assert.Equal(501, Assert.Single(GameManager.Instance.Friends).userId);
	}
}
