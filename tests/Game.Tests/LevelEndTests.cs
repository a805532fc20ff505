using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The end of a level played by pointer on the first start's board: the first level won through its
// final splash and level-done window, kept on the map and by the server; running out of moves.
[Collection("Player state")]
public class LevelEndTests : IDisposable
{
	const string Board = "NormalGame/TopLeft/BoardInit/Board/Shake/MainTiles";
	readonly string dir = Path.Combine(Path.GetTempPath(), "end-" + Path.GetRandomFileName());
	GameServer.Server server;
	GameBoard board;

	public LevelEndTests()
	{
		Directory.CreateDirectory(dir);
		server = new GameServer.Server(null, null, Path.Combine(dir, "server.json"));
		server.Start();
		Config.APP_URL = server.Url;
		EngineHost.Reset();
		EngineHost.PrefsPath = Path.Combine(dir, "prefs.json");
		typeof(MobilePrefs).GetField("s_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		EngineHost.LoadScene("init");
		RunUntil(() => EngineHost.Find("InitScript") == null, 20);
		EngineHost.RunFrames(120);
		board = EngineHost.Find("NormalGame").GetComponent<GameBoard>();
	}

	public void Dispose()
	{
		GoogleIAPMgr.Instance.answerPaid = false;
		EngineHost.Reset();
		server.Stop();
		Directory.Delete(dir, true);
	}

	static bool RunUntil(Func<bool> done, float seconds)
	{
		for (int i = 0; i < seconds * 60 && !done(); i++) EngineHost.RunFrames(1);
		return done();
	}

	static bool Shown(string line)
	{
		return EngineHost.Screen().Contains(line);
	}

	static string Text(string path)
	{
		return EngineHost.Find("NormalGame/" + path).GetComponent<tk2dTextMesh>().Text;
	}

	// Presses on the first tile, moves over the others and lets go; then plays until the board is
	// ready again (or the final splash is announced).
	void Drag(List<MainTile> chain)
	{
		foreach (MainTile t in chain) {
			Vector3 p = EngineHost.Find(Board).transform.position + (Vector3)board.GetCenterPositionFromCoordinates(t.X, t.Y);
			EngineHost.SetPointer(p.x, p.y, true);
			EngineHost.RunFrames(1);
		}
		EngineHost.SetPointer(0, 0, false);
		RunUntil(() => EngineHost.Find("NormalGame/FinalSplash/text").active, 5);
	}

	// A path of neighbours of one colour (of any colour when colour is 0), depth first.
	bool FindChain(List<MainTile> path, int length, int colour)
	{
		if (path.Count == length) return true;
		MainTile last = path.Count > 0 ? path[path.Count - 1] : null;
		for (int x = 0; x < board.GetWidth(); x++) {
			for (int y = 0; y < board.GetHeight(); y++) {
				MainTile t = board.GetMainTile(x, y);
				if (t.Object.Id != Constants.MAIN_TILE_OBJECT_MATCHABLE || path.Contains(t) || colour != 0 && t.Param != colour
					|| last != null && (t.Param != last.Param || !board.AreTilesNeighbors(last, t))) continue;
				path.Add(t);
				if (FindChain(path, length, colour)) return true;
				path.RemoveAt(path.Count - 1);
			}
		}
		return false;
	}

	List<MainTile> Chain(int length, int colour)
	{
		List<MainTile> chain = new List<MainTile>();
		return FindChain(chain, length, colour) ? chain : null;
	}

	[Fact]
	public void WonLevelShowsSplashAndStarsThatTheMapAndTheServerKeep()
	{
		// The tutorial's two chains and its last bubble, then the starfish of the goal.
		Drag(new List<MainTile> { board.GetMainTile(2, 3), board.GetMainTile(3, 3), board.GetMainTile(4, 3) });
		Drag(new List<MainTile> { board.GetMainTile(1, 5), board.GetMainTile(2, 5), board.GetMainTile(3, 5), board.GetMainTile(4, 5) });
		Assert.True(EngineHost.Click(Board.Replace("MainTiles", "TutorialHighlights/TutorialCreature(Clone)/colliderBg")));
		EngineHost.RunFrames(60);
		for (int n = 0; n < 10 && Text("BoardTopBar/Goals/Goal1/amountText") != "0"; n++) {
			Drag(Chain(5, 1) ?? Chain(4, 1) ?? Chain(3, 1) ?? Chain(3, 0));
		}
		Assert.Equal("Final Splash!", Text("FinalSplash/text"));
		Assert.True(EngineHost.Find("NormalGame/FinalSplash/text").active);
		int turns = int.Parse(Text("BoardTopBar/turnsText"));
		Assert.True(turns > 0);

		// The splash spends the moves left, then the win banner and the level-done window.
		Assert.True(RunUntil(() => Shown("NormalGame/LevelCompleted (0, 0)"), 60));
		Assert.Equal("0", Text("BoardTopBar/turnsText"));
		Assert.True(RunUntil(() => Shown("NormalGame/LevelDone/Star3/lit (768, 0) sprite: big_star"), 10));
		LevelData level = GameManager.Instance.GetLevel(Constants.FIRST_LEVEL);
		Assert.Equal(3, level.stars);
		Assert.Equal(Utils.FormatNumber(level.score), Text("LevelDone/scoreText"));

		EngineHost.Click("NormalGame/LevelDone/Continue");
		EngineHost.RunFrames(60);
		Assert.True(Shown("Map/Level101/MapLevel(Clone)/mainCont/star3 (0, 0) sprite: map_star"));

		// Sent to the server, whose copy survives its restart.
		Assert.True(RunUntil(() => MobilePrefs.Instance.LocalHistory.Count == 0, 10));
		server.Stop();
		server = new GameServer.Server(null, null, Path.Combine(dir, "server.json"));
		Dictionary<string, object> data = (Dictionary<string, object>)Json.Deserialize(server.PlayerData(MobilePrefs.Instance.UserId));
		Dictionary<string, object> saved = ((List<object>)data["levels"]).ConvertAll(l => (Dictionary<string, object>)l).Find(l => Utils.ParseInt(l["id"]) == Constants.FIRST_LEVEL);
		Assert.Equal(3, Utils.ParseInt(saved["stars"]));
		Assert.Equal(level.score, Utils.ParseInt(saved["score"]));
	}

	[Fact]
	public void OutOfMovesBuysFiveMovesThroughTheCoinShopAndPlayGoesOn()
	{
		// A level without a tutorial, opened as the transition does, with its last move left.
		NormalBoardInit.LEVEL = 206;
		EventManager.Instance.TriggerEvent(new WindowEvent("NormalGame", "Destroy"));
		UnityEngine.Random.seed = 7;
		Application.LoadLevelAdditiveAsync("normal");
		EngineHost.RunFrames(60);
		EventManager.Instance.QueueEvent(new BoardEvent("Start", 0));
		EngineHost.RunFrames(120);
		board = EngineHost.Find("NormalGame").GetComponent<GameBoard>();
		typeof(GameBoard).GetField("turnsLeft", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(board, 1);

		Drag(Chain(3, 0));
		Assert.True(RunUntil(() => Shown("NormalGame/OutOfTurns/addMovesText (768, 0) text: +5 Moves"), 5));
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
		Assert.True(RunUntil(() => Text("BoardTopBar/turnsText") == "5", 5));
		Assert.Equal(50 + 100 - 90, GameManager.Instance.Coins);
		Assert.Equal(0, GameManager.Instance.GetPowerup(Constants.POWERUP_TURNS5).amount);
		Assert.False(Shown("NormalGame/OutOfTurns/addMovesText (768, 0)"));

		// A second after the moves the board is ready again.
		EngineHost.RunFrames(120);
		Drag(Chain(3, 0));
		Assert.Equal("4", Text("BoardTopBar/turnsText"));
		// The server bought and spent the moves too.
		Assert.True(RunUntil(() => MobilePrefs.Instance.LocalHistory.Count == 0, 10));
		Assert.Contains("{\"id\":6,\"amount\":0}", server.PlayerData(MobilePrefs.Instance.UserId));
	}
}
