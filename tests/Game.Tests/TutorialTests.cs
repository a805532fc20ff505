using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The tutorials as a player meets them: the first level's scripted turns on a new player's first
// start, the next start on the map; a powerup taught free on its level; a booster taught free on
// its select-level window.
[Collection("Player state")]
public class TutorialTests : GameTest
{
	const string Creature = "NormalGame/TopLeft/BoardInit/Board/Shake/TutorialHighlights/TutorialCreature(Clone)/";
	GameBoard board;

	public TutorialTests() : base(keepState: true)
	{
	}

	static string Say { get { return TestGame.Text(Creature + "bubbleTextNormal"); } }

	static string Turns { get { return TestGame.Text("NormalGame/BoardTopBar/turnsText"); } }

	// A returning player whose levels up to the given one are won with their tutorials.
	void Returning(int last)
	{
		GameData d = GameData.Default();
		foreach (Constants.Level l in Constants.getLEVELSList()) {
			if (l.id > last) break;
			d.levels.Add(new LevelData(l.id, 3, 9000, 1));
			d.tutorials.Add(l.id);
		}
		d.unlockedSections.Add(2);
		TestGame.Start(Prefs, d);
	}

	void Open(int level)
	{
		EngineHost.Click("Map/Level" + level + "/MapLevel(Clone)");
		EngineHost.RunFrames(30);
	}

	[Fact]
	public void FirstLevelTakesOnlyTheScriptedChainsAndOnceWonTheNextStartOpensTheMap()
	{
		TestGame.Start(Prefs);
		TestGame.RunUntil(() => Say != null, 5);
		board = TestGame.Board;
		Assert.Equal("Drag across the three Starfish to match them!", Say);
		Assert.NotNull(EngineHost.Find("NormalGame/TopLeft/BoardInit/Board/Shake/TutorialHighlights/TutorialBoardHand(Clone)"));
		string turns = Turns;

		// Three of the next turn's four octopuses: off the script now, and too few in their turn.
		TestGame.Drag(board, 1, 5, 2, 5, 3, 5);
		Assert.Equal(turns, Turns);
		TestGame.Drag(board, 2, 3, 3, 3, 4, 3);
		Assert.StartsWith("Great! Longer chains", Say);
		TestGame.Drag(board, 1, 5, 2, 5, 3, 5);
		Assert.Equal((int.Parse(turns) - 1).ToString(), Turns);
		TestGame.Drag(board, 1, 5, 2, 5, 3, 5, 4, 5);
		Assert.Equal("Collect 10 Starfish before you run out of moves!", Say);

		// Its last bubble waits for its button; then the goal is played to the end.
		turns = Turns;
		TestGame.Drag(board, TestGame.Chain(board, 3));
		Assert.Equal(turns, Turns);
		Assert.True(EngineHost.Click(Creature + "colliderBg"));
		EngineHost.RunFrames(60);
		Assert.False(GameManager.Instance.IsTutorialDone(Constants.FIRST_LEVEL));
		TestGame.PlayTheGoal(board, 12);
		TestGame.RunUntil(() => EngineHost.Screen().Contains("NormalGame/LevelDone/titleText (768, 0)"), 60);
		Assert.True(GameManager.Instance.IsTutorialDone(Constants.FIRST_LEVEL));

		TestGame.Start(Prefs);
		EngineHost.RunFrames(60);
		Assert.NotNull(EngineHost.Find("Map/Level102"));
		Assert.Null(EngineHost.Find("NormalGame"));
	}

	[Fact]
	public void PowerupLevelGivesItsPowerupToTryFree()
	{
		Returning(101);
		Open(102);
		EngineHost.Click("SelectLevel/Play");
		TestGame.RunUntil(() => Say != null, 20);
		board = TestGame.Board;
		TestGame.RunUntil(() => TestGame.Ready(board), 10);
		Assert.EndsWith("Tap the Trident below to try it for free!", Say);
		Assert.Equal("1", TestGame.Text("NormalGame/PowerupsListBar/PowerupListItem4/numberText"));

		EngineHost.Click("NormalGame/PowerupsListBar/PowerupListItem4");
		EngineHost.RunFrames(30);
		Assert.Equal("Move it onto the marked fish.", Say);
		Vector3 p = TestGame.WorldPosition(board, board.GetMainTile(3, 5));
		EngineHost.SetPointer(p.x, p.y, true);
		EngineHost.RunFrames(31);
		Assert.Equal("Now let go to use it!", Say);
		EngineHost.SetPointer(0, 0, false);
		EngineHost.RunFrames(300);

		Assert.StartsWith("Well done!", Say);
		Assert.True(GameManager.Instance.IsTutorialDone(102));
		Assert.Equal(1, GameManager.Instance.GetPowerup(Constants.POWERUP_TRIDENT).amount);
		Assert.DoesNotContain(MobilePrefs.Instance.LocalHistory, a => a.action == Constants.ACTION_POWERUP_USED);
	}

	[Fact]
	public void BoosterLevelOffersItsBoosterFreeOnTheSelectLevelWindow()
	{
		Returning(202);
		Open(203);
		Assert.Equal("1", TestGame.Text("SelectLevel/Booster7/amountText"));
		Assert.Equal(0, GameManager.Instance.GetPowerup(Constants.POWERUP_TURNS3_BOOSTER).amount);

		EngineHost.Click("SelectLevel/Booster7");
		EngineHost.Click("SelectLevel/Play");
		Assert.Equal(new List<int> { Constants.POWERUP_TURNS3_BOOSTER }, NormalBoardInit.POWERUPS);
		Assert.Equal(0, GameManager.Instance.GetPowerup(Constants.POWERUP_TURNS3_BOOSTER).amount);
		Assert.Single(MobilePrefs.Instance.LocalHistory, a => a.action == Constants.ACTION_POWERUP_USED && a.intParam1 == Constants.POWERUP_TURNS3_BOOSTER);
	}
}
