using System;
using System.IO;
using UnityEngine;
using Xunit;

// The mobile start on the real scene tables against the server stand-in: a new player registers,
// the map loads, and the first level's tutorial board follows.
[Collection("Player state")]
public class StartTests : IDisposable
{
	readonly string prefs = Path.Combine(Path.GetTempPath(), "start-" + Path.GetRandomFileName() + ".json");
	readonly GameServer.Server server = TestGame.Serve();

	public void Dispose()
	{
		EngineHost.Reset();
		server.Stop();
		File.Delete(prefs);
	}

	[Fact]
	public void MobileStartRegistersAndLoadsTheMap()
	{
		TestGame.Start(prefs);

		Assert.Null(EngineHost.Find("InitScript"));
		long userId = Assert.Single(server.UserIds);
		Assert.True(MobilePrefs.Instance.IsUserRegistered);
		Assert.Equal(userId, GameManager.Instance.UserId);
		foreach (string name in new[] { "Map", "LivesCoinsBar", "SelectLevel", "Transition", "NormalGame" })
			Assert.NotNull(EngineHost.Find(name));
		Assert.Equal(Constants.FIRST_LEVEL, NormalBoardInit.LEVEL);
	}
}
