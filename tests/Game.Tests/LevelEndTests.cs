using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The end of a level played by pointer on the first start's board: the first level won through its
// final splash and level-done window, kept on the map and by the server; running out of moves.
[Collection("Player state")]
public class LevelEndTests : GameTest
{
	GameBoard board;

	public LevelEndTests() : base(keepState: true)
	{
		TestGame.Start(Prefs);
		EngineHost.RunFrames(120);
		board = TestGame.Board;
	}

	static bool Shown(string line)
	{
		return EngineHost.Screen().Contains(line);
	}

	static string Text(string path)
	{
		return TestGame.Text("NormalGame/" + path);
	}

	[Fact]
	public void WonLevelShowsSplashAndStarsThatTheMapAndTheServerKeep()
	{
		// The tutorial's two chains and its last bubble, then the starfish of the goal.
		TestGame.Drag(board, 2, 3, 3, 3, 4, 3);
		TestGame.Drag(board, 1, 5, 2, 5, 3, 5, 4, 5);
		Assert.True(EngineHost.Click("NormalGame/TopLeft/BoardInit/Board/Shake/TutorialHighlights/TutorialCreature(Clone)/colliderBg"));
		EngineHost.RunFrames(60);
		TestGame.PlayTheGoal(board, 10);
		Assert.Equal("Final Splash!", Text("FinalSplash/text"));
		Assert.True(EngineHost.Find("NormalGame/FinalSplash/text").active);
		int turns = int.Parse(Text("BoardTopBar/turnsText"));
		Assert.True(turns > 0);

		// The splash spends the moves left, then the win banner and the level-done window.
		TestGame.RunUntil(() => Shown("NormalGame/LevelCompleted (0, 0)"), 60);
		Assert.Equal("0", Text("BoardTopBar/turnsText"));
		TestGame.RunUntil(() => Shown("NormalGame/LevelDone/Star3/lit (768, 0) sprite: big_star"), 10);
		LevelData level = GameManager.Instance.GetLevel(Constants.FIRST_LEVEL);
		Assert.Equal(3, level.stars);
		Assert.Equal(Utils.FormatNumber(level.score), Text("LevelDone/scoreText"));

		EngineHost.Click("NormalGame/LevelDone/Continue");
		EngineHost.RunFrames(60);
		Assert.True(Shown("Map/Level101/MapLevel(Clone)/mainCont/star3 (0, 0) sprite: map_star"));

		// Sent to the server, whose copy survives its restart.
		TestGame.RunUntil(() => MobilePrefs.Instance.LocalHistory.Count == 0, 10);
		server.Stop();
		GameServer.Server again = new GameServer.Server(null, null, Path.Combine(dir, "server.json"));
		Dictionary<string, object> saved = ((List<object>)TestGame.ServerData(again)["levels"]).ConvertAll(l => (Dictionary<string, object>)l).Find(l => Utils.ParseInt(l["id"]) == Constants.FIRST_LEVEL);
		Assert.Equal(3, Utils.ParseInt(saved["stars"]));
		Assert.Equal(level.score, Utils.ParseInt(saved["score"]));
	}

	[Fact]
	public void OutOfMovesBuysFiveMovesThroughTheCoinShopAndPlayGoesOn()
	{
		// A level without a tutorial, opened as the transition does, with its last move left.
		board = TestGame.Open(206, 120);
		typeof(GameBoard).GetField("turnsLeft", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(board, 1);

		TestGame.Drag(board, TestGame.Chain(board, 3));
		TestGame.RunUntil(() => Shown("NormalGame/OutOfTurns/addMovesText (768, 0) text: +5 Moves"), 5);
		Assert.Equal("0", Text("BoardTopBar/turnsText"));
		Assert.Equal("90", Text("OutOfTurns/addMovesCost"));

		// Too few coins for the moves: the coin shop opens, and a purchase there buys them.
		GameManager.Instance.Coins = 50;
		EngineHost.Click("NormalGame/OutOfTurns/AddMoves");
		EngineHost.RunFrames(30);
		Assert.True(Shown("BuyCoinsWindow/Coins1/costText (768, 0)"));
		Assert.Equal("0", Text("BoardTopBar/turnsText"));
		GoogleIAPMgr.Instance.answerPaid = true;
		EngineHost.Click("BuyCoinsWindow/Coins1");
		TestGame.RunUntil(() => Text("BoardTopBar/turnsText") == "5", 5);
		Assert.Equal(50 + 100 - 90, GameManager.Instance.Coins);
		Assert.Equal(0, GameManager.Instance.GetPowerup(Constants.POWERUP_TURNS5).amount);
		Assert.False(Shown("NormalGame/OutOfTurns/addMovesText (768, 0)"));

		// A second after the moves the board is ready again.
		EngineHost.RunFrames(120);
		TestGame.Drag(board, TestGame.Chain(board, 3));
		Assert.Equal("4", Text("BoardTopBar/turnsText"));
		// The server bought and spent the moves too.
		TestGame.RunUntil(() => MobilePrefs.Instance.LocalHistory.Count == 0, 10);
		Assert.Contains("{\"id\":6,\"amount\":0}", server.PlayerData(MobilePrefs.Instance.UserId));
	}
}
