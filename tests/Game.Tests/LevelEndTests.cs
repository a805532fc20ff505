using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The end of a level played by pointer on the first start's board: the first level won through its
// final splash and level-done window, kept on the map and by the server; running out of moves; a
// returning player's level lost by giving up, its life spent; a board left with no possible chain
// shuffled.
[Collection("Player state")]
public class LevelEndTests : GameTest, IEventListener
{
	GameBoard board;
	// Where each piece was drawn when the shuffling notice came on screen.
	Dictionary<MainObject, Vector2> drawnAtNotice;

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

	void IEventListener.HandleEvent(IEvent e)
	{
		if (((WindowEvent)e).name == "NoTurnsPossibleShuffling" && EngineHost.Find("NormalGame/NoTurnsPossibleShuffling/text").active)
			drawnAtNotice = Pieces().ToDictionary(t => t.Object, Drawn);
	}

	List<MainTile> Pieces()
	{
		return TestGame.All(board).FindAll(t => t.Object.Id == Constants.MAIN_TILE_OBJECT_MATCHABLE);
	}

	static Vector2 Drawn(MainTile t)
	{
		return t.Object.BoardObj.transform.position;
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

	[Fact]
	public void GivingUpOutOfMovesReopensTheLevelsSelectionWithTheLifeSpent()
	{
		// A returning player's level without a tutorial, played from the map with its last move left.
		GameData d = GameData.Default();
		foreach (int id in new[] { 101, 102, 103, 104, 105, 106, 201, 202, 203, 204, 205 }) d.levels.Add(new LevelData(id, 3, 9000, 1));
		d.tutorials.AddRange(new[] { 101, 102, 103, 104, 105, 106, 201, 202, 204 });
		TestGame.Start(Path.Combine(dir, "returning.json"), d);
		int lives = GameManager.Instance.Lives;
		TestGame.Click("Map/Level206/MapLevel(Clone)");
		TestGame.Click("SelectLevel/Play");
		TestGame.RunUntil(() => EngineHost.Find("NormalGame") != null && TestGame.Ready(TestGame.Board), 20);
		board = TestGame.Board;
		typeof(GameBoard).GetField("turnsLeft", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(board, 1);
		TestGame.Drag(board, TestGame.Chain(board, 3));
		Assert.True(Shown("NormalGame/OutOfTurns/giveUpText (768, 0) text: Give Up"));

		TestGame.Click("NormalGame/OutOfTurns/GiveUp", 60);
		Assert.True(Shown("SelectLevel/levelText (768, 0) text: Level 12"));
		Assert.Equal(lives - 1, GameManager.Instance.Lives);
		TestGame.RunUntil(() => MobilePrefs.Instance.LocalHistory.Count == 0, 10);
		Assert.Equal(lives - 1, Utils.ParseInt(TestGame.ServerData(server)["lives"]));
	}

	[Fact]
	public void NoPossibleChainShufflesThePiecesAndTheNextChainIsTaken()
	{
		// Level 205's pieces fixed by the seed, played by chains of three until none is left.
		board = TestGame.Open(205, 120);
		EventManager.Instance.AddListener(this, "WindowEvent");
		for (int n = 0; n < 25 && drawnAtNotice == null; n++) TestGame.Drag(board, TestGame.Chain(board, 3));
		Assert.NotNull(drawnAtNotice);

		// Each piece ends up drawn on its new hex, the pieces away from where they were.
		Assert.All(Pieces(), t => Assert.True(Drawn(t) == (Vector2)TestGame.WorldPosition(board, t)));
		Assert.Contains(Pieces(), t => Drawn(t) != drawnAtNotice[t.Object]);
		string turns = Text("BoardTopBar/turnsText");
		TestGame.Drag(board, TestGame.Chain(board, 3));
		Assert.Equal(int.Parse(turns) - 1, int.Parse(Text("BoardTopBar/turnsText")));
	}
}
