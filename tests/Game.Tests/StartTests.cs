using System;
using System.IO;
using UnityEngine;
using Xunit;

// The mobile start on the real scene tables against the server stand-in: a new player registers,
// the map loads, and the first level's tutorial board follows.
[Collection("Player state")]
public class StartTests : GameTest
{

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
}
