using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The tutorials as a player meets them: the first level's scripted turns on a new player's first
// start, the next start on the map; a powerup taught free on its level; a booster taught free on
// its select-level window.
[Collection("Player state")]
public class TutorialTests : IDisposable
{
	const string Board = "NormalGame/TopLeft/BoardInit/Board/Shake/MainTiles";
	const string Creature = "NormalGame/TopLeft/BoardInit/Board/Shake/TutorialHighlights/TutorialCreature(Clone)/";
	readonly string dir = Path.Combine(Path.GetTempPath(), "tut-" + Path.GetRandomFileName());
	GameServer.Server server;
	GameBoard board;

	public TutorialTests()
	{
		Directory.CreateDirectory(dir);
		EngineHost.Reset();
		EngineHost.PrefsPath = Path.Combine(dir, "prefs.json");
		foreach (Type t in new[] { typeof(MobilePrefs), typeof(GameManager) })
			t.GetField("s_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	public void Dispose()
	{
		EngineHost.Reset();
		if (server != null) server.Stop();
		Directory.Delete(dir, true);
	}

	static bool RunUntil(Func<bool> done, float seconds)
	{
		for (int i = 0; i < seconds * 60 && !done(); i++) EngineHost.RunFrames(1);
		return done();
	}

	static string Text(string path)
	{
		GameObject o = EngineHost.Find(path);
		return o == null ? null : o.GetComponent<tk2dTextMesh>().Text;
	}

	static string Say { get { return Text(Creature + "bubbleTextNormal"); } }

	static string Turns { get { return Text("NormalGame/BoardTopBar/turnsText"); } }

	void Start()
	{
		EngineHost.LoadScene("init");
		RunUntil(() => EngineHost.Find("InitScript") == null, 20);
	}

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
		MobilePrefs.Instance.GameDataString = Json.Serialize(d);
		Start();
	}

	void Pointer(int x, int y, bool down)
	{
		Vector3 p = EngineHost.Find(Board).transform.position + (Vector3)board.GetCenterPositionFromCoordinates(x, y);
		EngineHost.SetPointer(p.x, p.y, down);
		EngineHost.RunFrames(1);
	}

	// Presses on the first hex, moves over the others and lets go; then lets the board settle.
	void Drag(params int[] xy)
	{
		for (int i = 0; i < xy.Length; i += 2) Pointer(xy[i], xy[i + 1], true);
		EngineHost.SetPointer(0, 0, false);
		RunUntil(() => EngineHost.Find("NormalGame/FinalSplash/text").active, 5);
	}

	// The hexes of a chain of neighbours of one colour (of any colour when colour is 0).
	bool FindChain(List<int> path, int length, int colour)
	{
		if (path.Count == length * 2) return true;
		MainTile last = path.Count > 0 ? board.GetMainTile(path[path.Count - 2], path[path.Count - 1]) : null;
		for (int x = 0; x < board.GetWidth(); x++) {
			for (int y = 0; y < board.GetHeight(); y++) {
				MainTile t = board.GetMainTile(x, y);
				bool inPath = false;
				for (int i = 0; i < path.Count; i += 2) inPath |= path[i] == x && path[i + 1] == y;
				if (inPath || t.Object.Id != Constants.MAIN_TILE_OBJECT_MATCHABLE || colour != 0 && t.Param != colour
					|| last != null && (t.Param != last.Param || !board.AreTilesNeighbors(last, t))) continue;
				path.Add(x);
				path.Add(y);
				if (FindChain(path, length, colour)) return true;
				path.RemoveRange(path.Count - 2, 2);
			}
		}
		return false;
	}

	int[] Chain(int length, int colour)
	{
		List<int> path = new List<int>();
		return FindChain(path, length, colour) ? path.ToArray() : null;
	}

	void Open(int level)
	{
		EngineHost.Click("Map/Level" + level + "/MapLevel(Clone)");
		EngineHost.RunFrames(30);
	}

	[Fact]
	public void FirstLevelTakesOnlyTheScriptedChainsAndOnceWonTheNextStartOpensTheMap()
	{
		server = new GameServer.Server(null, null, Path.Combine(dir, "server.json"));
		server.Start();
		Config.APP_URL = server.Url;
		Start();
		RunUntil(() => EngineHost.Find(Creature) != null, 5);
		board = EngineHost.Find("NormalGame").GetComponent<GameBoard>();
		Assert.Equal("Drag across the three Starfish to match them!", Say);
		Assert.NotNull(EngineHost.Find("NormalGame/TopLeft/BoardInit/Board/Shake/TutorialHighlights/TutorialBoardHand(Clone)"));
		string turns = Turns;

		// Three of the next turn's four octopuses: off the script now, and too few in their turn.
		Drag(1, 5, 2, 5, 3, 5);
		Assert.Equal(turns, Turns);
		Drag(2, 3, 3, 3, 4, 3);
		Assert.StartsWith("Great! Longer chains", Say);
		Drag(1, 5, 2, 5, 3, 5);
		Assert.Equal((int.Parse(turns) - 1).ToString(), Turns);
		Drag(1, 5, 2, 5, 3, 5, 4, 5);
		Assert.Equal("Collect 10 Starfish before you run out of moves!", Say);

		// Its last bubble waits for its button; then the goal is played to the end.
		turns = Turns;
		Drag(Chain(3, 0));
		Assert.Equal(turns, Turns);
		Assert.True(EngineHost.Click(Creature + "colliderBg"));
		EngineHost.RunFrames(60);
		Assert.False(GameManager.Instance.IsTutorialDone(Constants.FIRST_LEVEL));
		for (int n = 0; n < 12 && Text("NormalGame/BoardTopBar/Goals/Goal1/amountText") != "0"; n++)
			Drag(Chain(5, 1) ?? Chain(4, 1) ?? Chain(3, 1) ?? Chain(3, 0));
		Assert.True(RunUntil(() => EngineHost.Screen().Contains("NormalGame/LevelDone/titleText (768, 0)"), 60));
		Assert.True(GameManager.Instance.IsTutorialDone(Constants.FIRST_LEVEL));

		EngineHost.Reset();
		foreach (Type t in new[] { typeof(MobilePrefs), typeof(GameManager) })
			t.GetField("s_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		Start();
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
		RunUntil(() => EngineHost.Find(Creature) != null, 20);
		board = EngineHost.Find("NormalGame").GetComponent<GameBoard>();
		Assert.EndsWith("Tap the Trident below to try it for free!", Say);
		Assert.Equal("1", Text("NormalGame/PowerupsListBar/PowerupListItem4/numberText"));

		EngineHost.Click("NormalGame/PowerupsListBar/PowerupListItem4");
		EngineHost.RunFrames(30);
		Assert.Equal("Move it onto the marked fish.", Say);
		Pointer(3, 5, true);
		EngineHost.RunFrames(30);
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
		Assert.Equal("1", Text("SelectLevel/Booster7/amountText"));
		Assert.Equal(0, GameManager.Instance.GetPowerup(Constants.POWERUP_TURNS3_BOOSTER).amount);

		EngineHost.Click("SelectLevel/Booster7");
		EngineHost.Click("SelectLevel/Play");
		Assert.Equal(new List<int> { Constants.POWERUP_TURNS3_BOOSTER }, NormalBoardInit.POWERUPS);
		Assert.Equal(0, GameManager.Instance.GetPowerup(Constants.POWERUP_TURNS3_BOOSTER).amount);
		Assert.Single(MobilePrefs.Instance.LocalHistory, a => a.action == Constants.ACTION_POWERUP_USED && a.intParam1 == Constants.POWERUP_TURNS3_BOOSTER);
	}
}
