using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// Playing a level by pointer: the first start's board (level 101, a collect level with its scripted
// first chain), and free play on a level without a tutorial.
[Collection("Player state")]
public class BoardPlayTests : IDisposable
{
	const string Board = "NormalGame/TopLeft/BoardInit/Board/Shake/MainTiles";
	readonly string prefs = Path.Combine(Path.GetTempPath(), "play-" + Path.GetRandomFileName() + ".json");
	readonly GameServer.Server server = new GameServer.Server(null);
	GameBoard board;

	public BoardPlayTests()
	{
		server.Start();
		Config.APP_URL = server.Url;
		EngineHost.Reset();
		EngineHost.PrefsPath = prefs;
		typeof(MobilePrefs).GetField("s_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		// The mobile start of a new player ends on the first level's board.
		EngineHost.LoadScene("init");
		for (int i = 0; i < 1200 && EngineHost.Find("InitScript") != null; i++) EngineHost.RunFrames(1);
		EngineHost.RunFrames(120);
		board = EngineHost.Find("NormalGame").GetComponent<GameBoard>();
	}

	public void Dispose()
	{
		EngineHost.Reset();
		server.Stop();
		File.Delete(prefs);
	}

	int Score { get { return (int)typeof(GameBoard).GetField("score", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(board); } }

	static string Text(string path)
	{
		return EngineHost.Find("NormalGame/BoardTopBar/" + path).GetComponent<tk2dTextMesh>().Text;
	}

	Vector3 WorldPosition(MainTile t)
	{
		return EngineHost.Find(Board).transform.position + (Vector3)board.GetCenterPositionFromCoordinates(t.X, t.Y);
	}

	// Presses on the first tile, moves over the others and lets go, then lets the board settle.
	void Drag(List<MainTile> chain)
	{
		foreach (MainTile t in chain) {
			Vector3 p = WorldPosition(t);
			EngineHost.SetPointer(p.x, p.y, true);
			EngineHost.RunFrames(1);
		}
		EngineHost.SetPointer(0, 0, false);
		EngineHost.RunFrames(300);
	}

	List<MainTile> Tiles(params int[] xy)
	{
		List<MainTile> r = new List<MainTile>();
		for (int i = 0; i < xy.Length; i += 2) r.Add(board.GetMainTile(xy[i], xy[i + 1]));
		return r;
	}

	IEnumerable<MainTile> All()
	{
		for (int x = 0; x < board.GetWidth(); x++)
			for (int y = 0; y < board.GetHeight(); y++)
				yield return board.GetMainTile(x, y);
	}

	bool Filled()
	{
		foreach (MainTile t in All()) if (t.Object == null) return false;
		return true;
	}

	int Effects()
	{
		int n = 0;
		foreach (MainTile t in All()) if (t.Object.EffectType != MainObject.ObjectEffect.None) n++;
		return n;
	}

	// A path of same-coloured neighbours of the given length, depth first from every tile.
	bool FindChain(List<MainTile> path, int length)
	{
		if (path.Count == length) return true;
		MainTile last = path.Count > 0 ? path[path.Count - 1] : null;
		foreach (MainTile t in All()) {
			if (t.Object.Id != Constants.MAIN_TILE_OBJECT_MATCHABLE || path.Contains(t) || last != null && (t.Param != last.Param || !board.AreTilesNeighbors(last, t))) continue;
			path.Add(t);
			if (FindChain(path, length)) return true;
			path.RemoveAt(path.Count - 1);
		}
		return false;
	}

	[Fact]
	public void FirstLevelsScriptedChainScoresCountsAMoveAndAdvancesTheGoal()
	{
		// The board is listed with each hex's piece at its place, inside the camera's view.
		string screen = EngineHost.Screen();
		foreach (MainTile t in All()) {
			Vector3 p = WorldPosition(t), s = Camera.main.WorldToScreenPoint(p);
			Assert.Contains(string.Format(CultureInfo.InvariantCulture, "Matchable{2}(Clone)/tileSprite ({0:0.##}, {1:0.##}) sprite: Matchable{2}", p.x, p.y, t.Param), screen);
			Assert.True(s.x > 0 && s.x < Screen.width && s.y > 0 && s.y < Screen.height);
		}
		int turns = int.Parse(Text("turnsText"));
		Assert.Equal("10", Text("Goals/Goal1/amountText"));

		Drag(Tiles(2, 3, 3, 3, 4, 3));

		Assert.Equal(300, Score);
		Assert.Equal((turns - 1).ToString(), Text("turnsText"));
		Assert.Equal("7", Text("Goals/Goal1/amountText"));
		Assert.True(Filled());
	}

	[Fact]
	public void FreePlayRefusesAChainOfTwoAndGivesALongChainAnEffectPiece()
	{
		// A level without a tutorial, opened as the transition does; the seed fixes its colours.
		NormalBoardInit.LEVEL = 206;
		EventManager.Instance.TriggerEvent(new WindowEvent("NormalGame", "Destroy"));
		UnityEngine.Random.seed = 7;
		Application.LoadLevelAdditiveAsync("normal");
		EngineHost.RunFrames(60);
		EventManager.Instance.QueueEvent(new BoardEvent("Start", 0));
		EngineHost.RunFrames(120);
		board = EngineHost.Find("NormalGame").GetComponent<GameBoard>();
		string turns = Text("turnsText");

		List<MainTile> two = new List<MainTile>();
		Assert.True(FindChain(two, 2));
		MainObject first = two[0].Object;
		Drag(two);
		Assert.Equal(0, Score);
		Assert.Equal(turns, Text("turnsText"));
		Assert.Same(first, two[0].Object);

		List<MainTile> chain = new List<MainTile>();
		Assert.True(FindChain(chain, 6));
		Drag(chain);
		Assert.True(Score > 0);
		Assert.Equal((int.Parse(turns) - 1).ToString(), Text("turnsText"));
		Assert.True(Filled());
		Assert.Equal(1, Effects());
	}
}
