using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The player's state through GameManager and MobilePrefs: a first run, a restart from the same
// PlayerPrefs file, lives regeneration and a level's friends.
[Collection("Player state")]
public class GameManagerTests
{
	readonly string file = Path.Combine(Path.GetTempPath(), "gm-" + Path.GetRandomFileName() + ".json");

	// What the mobile start does (InitScript.Start), after reloading PlayerPrefs and MobilePrefs from
	// the file as a new process would.
	void Restart()
	{
		EngineHost.PrefsPath = file;
		typeof(MobilePrefs).GetField("s_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		GameManager.Instance.Init(GameData.Deserialize(Json.Deserialize(MobilePrefs.Instance.GameDataString)));
	}

	[Fact]
	public void FirstRunStartsFromDefault()
	{
		Restart();
		Assert.Equal(Json.Serialize(GameData.Default()), MobilePrefs.Instance.GameDataString);
		Assert.Equal(GameData.Default().coins, GameManager.Instance.Coins);
		Assert.Equal(Constants.MAX_LIVES, GameManager.Instance.Lives);
		Assert.Equal(0, GameManager.Instance.GetLevel(Constants.FIRST_LEVEL).stars);
		Assert.False(GameManager.Instance.IsTutorialDone(Constants.FIRST_LEVEL));
	}

	[Fact]
	public void ChangesSurviveRestart()
	{
		Restart();
		GameManager.Instance.Coins += 25;
		int coins = GameManager.Instance.Coins;
		GameManager.Instance.UpdateLevel(new LevelData(Constants.FIRST_LEVEL, 3, 4200, 2));
		PowerupData p = GameManager.Instance.GetPowerup(2);
		p.amount += 3;
		GameManager.Instance.UpdatePowerup(p);

		Restart();
		Assert.Equal(coins, GameManager.Instance.Coins);
		Assert.Equal(3, GameManager.Instance.GetLevel(Constants.FIRST_LEVEL).stars);
		Assert.True(GameManager.Instance.IsLevelCompleted(Constants.FIRST_LEVEL));
		Assert.Equal(3, GameManager.Instance.GetPowerup(2).amount);
	}

	[Fact]
	public void LivesComeBackOnePerPeriodUpToMax()
	{
		Restart();
		int period = Constants.LIVES_UPDATE_TIME;
		int start = Utils.GetUnixTimestamp() - 2 * period - 10;
		GameManager.Instance.Lives = 1;
		GameManager.Instance.LastLifeTime = start;
		Assert.Equal(3, GameManager.Instance.Lives);
		Assert.Equal(start + 2 * period, GameManager.Instance.LastLifeTime);

		GameManager.Instance.LastLifeTime = Utils.GetUnixTimestamp() - 100 * period;
		Assert.Equal(Constants.MAX_LIVES, GameManager.Instance.Lives);
		Restart();
		Assert.Equal(Constants.MAX_LIVES, GameManager.Instance.Lives);
	}

	[Fact]
	public void LevelFriendsSortedByScoreWithPlayer()
	{
		Restart();
		GameManager.Instance.UpdateLevel(new LevelData(Constants.FIRST_LEVEL, 2, 5000, 1));
		GameManager.Instance.Friends = FriendData.DeserializeList(Json.Deserialize(
			"[{\"userId\":7,\"firstName\":\"Ann\",\"levels\":[{\"id\":101,\"stars\":1,\"score\":3000}]}," +
			"{\"userId\":8,\"firstName\":\"Bob\",\"levels\":[{\"id\":101,\"stars\":3,\"score\":9000}]}," +
			"{\"userId\":9,\"firstName\":\"Cy\",\"levels\":[]}]"));

		List<long> ids = new List<long>();
		foreach (FriendDataScore s in GameManager.Instance.GetSortedLevelFriendsIncludingPlayer(Constants.FIRST_LEVEL, false)) {
			ids.Add(s.userId);
		}
		Assert.Equal(new long[] { 8, GameManager.Instance.UserId, 7 }, ids);
		Assert.Equal(4, GameManager.Instance.GetSortedLevelFriendsIncludingPlayer(Constants.FIRST_LEVEL, true).Count);
	}
}
