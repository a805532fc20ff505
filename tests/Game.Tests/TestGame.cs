using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

// What the tests that start the game share: the server stand-in on 127.0.0.1, a fresh engine and
// player state, the mobile start, a level opened on the board and chains dragged on it by pointer.
static class TestGame
{
	const string MainTiles = "NormalGame/TopLeft/BoardInit/Board/Shake/MainTiles";

	// No test reaches the address written in Config: until a test starts the server stand-in, the game
	// talks to a closed port on this machine.
	[ModuleInitializer]
	internal static void PointAtThisMachine()
	{
		Config.APP_URL = "http://127.0.0.1:1/";
		Config.FACEBOOK_IMAGE_URL = "http://127.0.0.1:1/%s";
	}

	// A fresh engine; the player's state is read again from the prefs file, as a new process reads it.
	// The engine's run so far must have gone without a script throwing.
	public static void ResetPlayer(string prefsPath)
	{
		Assert.Empty(EngineHost.Exceptions);
		EngineHost.Reset();
		EngineHost.PrefsPath = prefsPath;
		foreach (Type t in new[] { typeof(MobilePrefs), typeof(GameManager) })
			t.GetField("s_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	// The mobile start on a fresh engine and the prefs file as it stands, or with a returning player's
	// data written into it: a new player ends on the first level's board, a returning one on the map.
	public static void Start(string prefsPath, GameData returning = null)
	{
		ResetPlayer(prefsPath);
		if (returning != null) MobilePrefs.Instance.GameDataString = Json.Serialize(returning);
		EngineHost.LoadScene("init");
		RunUntil(() => EngineHost.Find("InitScript") == null, 20);
	}

	// Runs frames until the condition holds; the test fails when it does not within the time.
	public static void RunUntil(Func<bool> done, float seconds)
	{
		Assert.True(Wait(done, seconds), "still waiting after " + seconds + " s");
	}

	static bool Wait(Func<bool> done, float seconds)
	{
		for (int i = 0; i < seconds * 60 && !done(); i++) EngineHost.RunFrames(1);
		return done();
	}

	// What the mobile start does first (InitScript.Start), as a new process: the saved player loaded.
	public static void Restore(string prefsPath)
	{
		ResetPlayer(prefsPath);
		GameManager.Instance.Init(GameData.Deserialize(Json.Deserialize(MobilePrefs.Instance.GameDataString)));
	}

	// On the map scene alone, without a start (the game offline): the given player, as a sync would load it.
	public static void OnMap(string prefsPath, GameData d)
	{
		ResetPlayer(prefsPath);
		GameManager.Instance.Init(d);
		EngineHost.LoadScene("map2");
		EngineHost.RunFrames(2);
	}

	// Clicks the object, which must be there, then runs the frames.
	public static void Click(string path, int frames = 30)
	{
		Assert.True(EngineHost.Click(path), path);
		EngineHost.RunFrames(frames);
	}

	// Whether the window stands in the middle of the screen.
	public static bool Shown(string window)
	{
		return EngineHost.Find(window).transform.position.x == GUIManager.Instance.VirtualWidth / 2;
	}

	// The text of the text mesh at the path, null when there is none.
	public static string Text(string path)
	{
		GameObject o = EngineHost.Find(path);
		return o == null ? null : o.GetComponent<tk2dTextMesh>().Text;
	}

	// The player's data as the server keeps it.
	public static Dictionary<string, object> ServerData(GameServer.Server server)
	{
		return (Dictionary<string, object>)Json.Deserialize(server.PlayerData(MobilePrefs.Instance.UserId));
	}

	// A won level's result as the board hands it to its window, and the window's Continue.
	public static void Win(int levelId)
	{
		WindowEvent show = new WindowEvent("LevelDone", "Show");
		show.obj = new LevelDoneWindowScript.LevelDoneInfo { levelId = levelId, score = 1000, stars = 3 };
		EventManager.Instance.QueueEvent(show);
		EngineHost.RunFrames(30);
		Click("NormalGame/LevelDone/Continue");
	}

	public static GameBoard Board { get { return EngineHost.Find("NormalGame").GetComponent<GameBoard>(); } }

	// Whether the board takes the player's input.
	public static bool Ready(GameBoard board)
	{
		return typeof(GameBoard).GetField("currentState", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(board).ToString() == "Play";
	}

	// A level opened as the transition opens it, its pieces fixed by the seed; the board after the frames.
	public static GameBoard Open(int level, int frames)
	{
		NormalBoardInit.LEVEL = level;
		EventManager.Instance.TriggerEvent(new WindowEvent("NormalGame", "Destroy"));
		UnityEngine.Random.seed = 7;
		Application.LoadLevelAdditiveAsync("normal");
		EngineHost.RunFrames(60);
		EventManager.Instance.QueueEvent(new BoardEvent("Start", 0));
		EngineHost.RunFrames(frames);
		return Board;
	}

	public static Vector3 WorldPosition(GameBoard board, MainTile t)
	{
		return EngineHost.Find(MainTiles).transform.position + (Vector3)board.GetCenterPositionFromCoordinates(t.X, t.Y);
	}

	public static List<MainTile> All(GameBoard board)
	{
		List<MainTile> r = new List<MainTile>();
		for (int x = 0; x < board.GetWidth(); x++)
			for (int y = 0; y < board.GetHeight(); y++) r.Add(board.GetMainTile(x, y));
		return r;
	}

	// Presses on the first hex, moves over the others and lets go; then plays until the board is ready
	// again (or the final splash is announced).
	public static void Drag(GameBoard board, List<MainTile> chain)
	{
		foreach (MainTile t in chain) {
			Vector3 p = WorldPosition(board, t);
			EngineHost.SetPointer(p.x, p.y, true);
			EngineHost.RunFrames(1);
		}
		EngineHost.SetPointer(0, 0, false);
		Wait(() => EngineHost.Find("NormalGame/FinalSplash/text").active, 5);
	}

	// The same over the hexes at the x, y pairs.
	public static void Drag(GameBoard board, params int[] xy)
	{
		List<MainTile> chain = new List<MainTile>();
		for (int i = 0; i < xy.Length; i += 2) chain.Add(board.GetMainTile(xy[i], xy[i + 1]));
		Drag(board, chain);
	}

	// A path of neighbours of one colour (of any colour when colour is 0), depth first; null if none.
	public static List<MainTile> Chain(GameBoard board, int length, int colour = 0)
	{
		List<MainTile> path = new List<MainTile>();
		return FindChain(board, path, length, colour) ? path : null;
	}

	static bool FindChain(GameBoard board, List<MainTile> path, int length, int colour)
	{
		if (path.Count == length) return true;
		MainTile last = path.Count > 0 ? path[path.Count - 1] : null;
		foreach (MainTile t in All(board)) {
			if (t.Object.Id != Constants.MAIN_TILE_OBJECT_MATCHABLE || path.Contains(t) || colour != 0 && t.Param != colour
				|| last != null && (t.Param != last.Param || !board.AreTilesNeighbors(last, t))) continue;
			path.Add(t);
			if (FindChain(board, path, length, colour)) return true;
			path.RemoveAt(path.Count - 1);
		}
		return false;
	}

	// Chains of starfish (colour 1), the longest found, or else any three, until the first goal is
	// reached or the chains run out.
	public static void PlayTheGoal(GameBoard board, int chains)
	{
		for (int n = 0; n < chains && Text("NormalGame/BoardTopBar/Goals/Goal1/amountText") != "0"; n++)
			Drag(board, Chain(board, 5, 1) ?? Chain(board, 4, 1) ?? Chain(board, 3, 1) ?? Chain(board, 3, 0));
	}
}

// A test of the game as it runs: a folder of its own for the prefs and the server stand-in's files, the
// server started on 127.0.0.1 with the seed (written there) and the game pointed at it, its state kept
// in server.json if asked (or no server, the game offline); at the end no script may have thrown, and
// the engine and what a test may have set are reset.
public abstract class GameTest : IDisposable
{
	protected readonly string dir = Path.Combine(Path.GetTempPath(), "game-" + Path.GetRandomFileName());
	protected readonly GameServer.Server server;

	protected GameTest(string seed = null, bool keepState = false, bool offline = false)
	{
		Directory.CreateDirectory(dir);
		if (offline) {
			TestGame.PointAtThisMachine();
			return;
		}
		if (seed != null) File.WriteAllText(Path.Combine(dir, "seed.json"), seed);
		server = new GameServer.Server(seed == null ? null : Path.Combine(dir, "seed.json"), null, keepState ? Path.Combine(dir, "server.json") : null);
		server.Start();
		Config.APP_URL = server.Url;
	}

	protected string Prefs { get { return Path.Combine(dir, "prefs.json"); } }

	public void Dispose()
	{
		try {
			Assert.Empty(EngineHost.Exceptions);
		}
		finally {
			GoogleIAPMgr.Instance.answerPaid = false;
			NormalBoardInit.POWERUPS = new List<int>();
			Prime31.FacebookCombo.SetProfile(null, null, null, null);
			EngineHost.Reset();
			if (server != null) server.Stop();
			Directory.Delete(dir, true);
		}
	}
}
