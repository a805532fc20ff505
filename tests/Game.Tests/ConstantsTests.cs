/*
 * Checks the level table as GameUtils serves it from the Constants data: map order and
 * next/previous links, the A/B variant's moves and star scores, star fractions from a score,
 * server level updates, and a sweep that the data covers every tile object and goal. Each test
 * first starts a player through Player, since GameUtils reads the variant and any stored updates
 * from the player set up there.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The game's data (Resources/Constants.json) as GameUtils and T serve it: the map order, the A/B
// variant's moves and stars, and level updates from the server.
[Collection("Player state")]
public class ConstantsTests
{
	// A fresh player in a fresh PlayerPrefs file (or started again on the given one), registered with
	// the given user id (even ids play variant A, odd ones B).
	static void Player(long userId, string prefs = null)
	{
		// A random temp file gives each test an empty PlayerPrefs file; passing a path instead
		// starts again on that file and whatever it already holds.
		TestGame.ResetPlayer(prefs ?? Path.Combine(Path.GetTempPath(), "constants-" + Path.GetRandomFileName() + ".json"));
		MobilePrefs.Instance.IsUserRegistered = true;
		GameData d = GameData.Default();
		d.userId = userId;
		GameManager.Instance.Init(d);
	}

	[Fact]
	public void LevelsFollowTheMap()
	{
		Player(2);
		// Map order runs section by section, so 106 is followed by 201 and 206 is the last level.
		List<int> ids = GameUtils.GetLevelsList().Select(l => l.id).ToList();
		Assert.Equal(new[] { 101, 102, 103, 104, 105, 106, 201, 202, 203, 204, 205, 206 }, ids);
		Assert.Equal(Constants.FIRST_LEVEL, ids[0]);
		Assert.Equal(201, GameUtils.GetNextLevel(106).id);
		Assert.Null(GameUtils.GetNextLevel(206));
		Assert.Equal(206, GameUtils.GetHighestLevel().id);
		Assert.Equal(106, GameUtils.GetLevel(201).previousLevelId);
		Assert.Equal(2, GameUtils.GetLevel(201).sectionId);
		Assert.Null(GameUtils.GetLevel(107));
	}

	[Theory]
	[InlineData(2, "A")]
	[InlineData(3, "B")]
	public void VariantPicksMovesAndStars(long userId, string variant)
	{
		Player(userId);
		Constants.Level l = GameUtils.GetLevel(101);
		bool a = variant == "A";
		Assert.Equal(variant, GameUtils.GetVariantText());
		// Even id 2 gets variant A (20 moves, 500/1000/1500); odd id 3 gets B (22 moves,
		// 450/900/1400).
		Assert.Equal(a ? 20 : 22, GameUtils.GetLevelMoves(l));
		Assert.Equal(a ? new[] { 500, 1000, 1500 } : new[] { 450, 900, 1400 },
			new[] { GameUtils.GetLevelStar1Score(l), GameUtils.GetLevelStar2Score(l), GameUtils.GetLevelStar3Score(l) });
		Assert.Equal(Constants.DIFFICULTY_TUTORIAL, GameUtils.GetLevelDifficulty(l));
	}

	[Theory]
	[InlineData(250, 0.5f)]
	[InlineData(750, 1.5f)]
	[InlineData(1250, 2.5f)]
	[InlineData(9000, 3f)]
	public void StarsFromScore(int score, float stars)
	{
		Player(2);
		// For variant A's 500/1000/1500, stars rise linearly within each band: 250 gives 0.5, 750
		// gives 1.5, 1250 gives 2.5, and 9000 is capped at 3; compared to three decimal places.
		Assert.Equal(stars, GameUtils.GetLevelStars(GameUtils.GetLevel(101), score), 3);
	}

	[Fact]
	public void ServerUpdateReplacesMovesAndVersionOnly()
	{
		Player(2);
		string sent = "{\"id\":206,\"version\":5,\"movesA\":40,\"movesB\":41,\"star1ScoreA\":100,\"star2ScoreA\":200,"
			+ "\"star3ScoreA\":300,\"star1ScoreB\":110,\"star2ScoreB\":210,\"star3ScoreB\":310,\"difficultyA\":1,\"difficultyB\":1}";
		// User 2 plays variant A, so the update's A fields are the ones read back.
		GameUtils.AddUpdatedLevel(Constants.LevelUpdate.Deserialize(Json.Deserialize(sent)));
		// MobilePrefs keeps the update through a restart.
		Player(2, EngineHost.PrefsPath);

		Constants.Level l = GameUtils.GetLevel(206);
		Constants.Level shared = Constants.getLEVELS()[206];
		// The update's version 5, 40 moves and 300 for three stars are served for level 206 after
		// the restart.
		Assert.Equal(new[] { 5, 40, 300 }, new[] { l.version, GameUtils.GetLevelMoves(l), GameUtils.GetLevelStar3Score(l) });
		// The shared table keeps its own values, so the update is held beside it rather than
		// written into it.
		Assert.Equal(new[] { 1, 26, 7500 }, new[] { shared.version, shared.movesA, shared.star3ScoreA });
	}

	// Together the levels place every tile object the board knows, meet every goal and use both
	// kinds of generator and a scrolling board; every id has its table entry.
	[Fact]
	public void LevelsCoverTheBoard()
	{
		// Every public const int of Constants, by name, found through reflection.
		Dictionary<string, int> c = typeof(Constants).GetFields().Where(f => f.IsLiteral && f.FieldType == typeof(int))
			.ToDictionary(f => f.Name, f => (int)f.GetValue(null));
		List<Constants.Level> levels = Constants.getLEVELSList();
		// Ids placed in any layer of any level.
		HashSet<int> placed = new HashSet<int>(levels.SelectMany(l => l.mainTiles.Concat(l.backgroundTiles).Concat(l.foregroundTiles)).Select(t => t.id));
		foreach (string name in c.Keys.Where(n => n.Contains("_TILE_OBJECT_") && !n.StartsWith("GENERATOR")))
		{
			Assert.True(Constants.getMAIN_TILE_OBJECTS().ContainsKey(c[name]) || Constants.getBACKGROUND_TILE_OBJECTS().ContainsKey(c[name])
				|| Constants.getFOREGROUND_TILE_OBJECTS().ContainsKey(c[name]), name);
			// NONE and EMPTY ids need a table entry but need not be placed.
			Assert.True(placed.Contains(c[name]) || name.EndsWith("NONE") || name.Contains("EMPTY"), name);
		}
		foreach (string name in c.Keys.Where(n => n.StartsWith("VICTORY_CONDITION_")))
		{
			Assert.Contains(levels, l => l.victoryConditionType == c[name]);
		}
		Assert.Contains(levels, l => l.generators.Contains(Constants.GENERATOR_TILE_OBJECT_BOTTOM));
		Assert.Contains(levels, l => l.height > Constants.MAX_BOARD_HEIGHT && l.scrollInfo.initialDirection == Constants.SCROLL_INITIAL_DIRECTION_BOT);
		foreach (Constants.Level l in levels)
		{
			// Main tiles fill the whole width by height grid.
			Assert.Equal(l.width * l.height, l.mainTiles.Count);
			// The first row of generators, one per column, must all be top generators.
			Assert.All(l.generators.Take(l.width), g => Assert.Equal(Constants.GENERATOR_TILE_OBJECT_TOP, g));
			Assert.True(l.star1ScoreA < l.star2ScoreA && l.star2ScoreA < l.star3ScoreA && l.star1ScoreB < l.star2ScoreB && l.star2ScoreB < l.star3ScoreB, "stars " + l.id);
			Assert.True(Constants.getDIFFICULTIES().ContainsKey(l.difficultyA) && Constants.getDIFFICULTIES().ContainsKey(l.difficultyB), "difficulty " + l.id);
		}
		Assert.True(Constants.getDIFFICULTIES().ContainsKey(Constants.DIFFICULTY_VERY_EASY));
	}
}
