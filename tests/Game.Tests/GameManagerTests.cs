/*
 * Drives GameManager against a PlayerPrefs file in the temp directory, reloading it with
 * TestGame.Restore to check that coins, level results and powerups persist, and that a level's
 * friends are ordered by score with the player among them.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The player's state through GameManager and MobilePrefs: a restart from the same PlayerPrefs file and
// a level's friends.
[Collection("Player state")]
public class GameManagerTests
{
	/// <summary>
	/// xUnit builds one instance per test, so each test gets its own randomly named file and starts
	/// fresh.
	/// </summary>
	readonly string file = Path.Combine(Path.GetTempPath(), "gm-" + Path.GetRandomFileName() + ".json");

	[Fact]
	public void ChangesSurviveRestart()
	{
		TestGame.Restore(file);
		GameManager.Instance.Coins += 25;
		int coins = GameManager.Instance.Coins;
		GameManager.Instance.UpdateLevel(new LevelData(Constants.FIRST_LEVEL, 3, 4200, 2));
		PowerupData p = GameManager.Instance.GetPowerup(2);
		p.amount += 3;
		GameManager.Instance.UpdatePowerup(p);

		// Restoring the same file again stands for a restart; the expected coins were read before
		// it.
		TestGame.Restore(file);
		Assert.Equal(coins, GameManager.Instance.Coins);
		Assert.Equal(3, GameManager.Instance.GetLevel(Constants.FIRST_LEVEL).stars);
		Assert.True(GameManager.Instance.IsLevelCompleted(Constants.FIRST_LEVEL));
		// The expected 3 holds because powerup 2 starts at zero in a fresh file.
		Assert.Equal(3, GameManager.Instance.GetPowerup(2).amount);
	}

	[Fact]
	public void LevelFriendsSortedByScoreWithPlayer()
	{
		TestGame.Restore(file);
		GameManager.Instance.UpdateLevel(new LevelData(Constants.FIRST_LEVEL, 2, 5000, 1));
		GameManager.Instance.Friends = FriendData.DeserializeList(Json.Deserialize(
			"[{\"userId\":7,\"firstName\":\"Ann\",\"levels\":[{\"id\":101,\"stars\":1,\"score\":3000}]}," +
			"{\"userId\":8,\"firstName\":\"Bob\",\"levels\":[{\"id\":101,\"stars\":3,\"score\":9000}]}," +
			"{\"userId\":9,\"firstName\":\"Cy\",\"levels\":[]}]"));

		List<long> ids = new List<long>();
		// Scores give the order Bob 9000, the player 5000, Ann 3000; Cy has no result for level
		// 101 and is left out with false, while true brings the count to 4.
		foreach (FriendDataScore s in GameManager.Instance.GetSortedLevelFriendsIncludingPlayer(Constants.FIRST_LEVEL, false)) {
			ids.Add(s.userId);
		}
		Assert.Equal(new long[] { 8, GameManager.Instance.UserId, 7 }, ids);
		Assert.Equal(4, GameManager.Instance.GetSortedLevelFriendsIncludingPlayer(Constants.FIRST_LEVEL, true).Count);
	}
}
