/*
 * Opens single levels and checks that each victory goal advances when chains are played beside or
 * on its piece. Progress is read from the board's private goal state and from the top bar's text.
 * Open sets the starting boosters, Chain searches the board for the best-aimed chain, and Play
 * drags such chains one move at a time until a goal predicate holds. The tests share a static
 * booster list and saved prefs, so the xUnit collection keeps them from running side by side.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// Each victory condition moved on through its mob by a player's chains next to it or on it. A level
// opens as the transition opens it, with a fixed seed and, unless a test says otherwise, a booster
// picked before it (a booster leaves the level's tutorial out).
[Collection("Player state")]
public class MobTests : GameTest
{
	/// <summary>
	/// The board of the level last opened; every helper below reads it, so Open must run first.
	/// </summary>
	GameBoard board;

	public MobTests()
	{
		TestGame.Start(Prefs);
	}

	void Open(int level, bool booster = true)
	{
		// Set before TestGame.Open so the level starts with it; the empty list is what lets level
		// 204's tutorial show.
		NormalBoardInit.POWERUPS = booster ? new List<int> { Constants.POWERUP_TURNS3_BOOSTER } : new List<int>();
		board = TestGame.Open(level, 400);
	}

	T Field<T>(string name) { return (T)typeof(GameBoard).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(board); }
	GameBoard.VictoryConditions Goals { get { return Field<GameBoard.VictoryConditions>("victoryConditions"); } }
	/// <summary>
	/// Progress of one collect goal; Find returns null when the level has no goal with that id, and
	/// the read then throws.
	/// </summary>
	int Collected(int id) { return Goals.collect.Find(c => c.id == id).current; }
	int Count(int id) { return board.GetMainObjectsById(id, true).Count; }

	static string Text(string path)
	{
		return TestGame.Text("NormalGame/BoardTopBar/" + path);
	}

	bool Next(MainTile t, params int[] ids)
	{
		foreach (MainObject o in board.GetNeighboringObjects(t.Hex)) if (Array.IndexOf(ids, o.Id) >= 0) return true;
		return false;
	}

	// The chain a player aiming at some cells picks: three to the longest given of a colour (a joker
	// fish goes with any) on screen, not started on ice, with the most aimed cells, else the lowest.
	List<MainTile> Chain(Func<MainTile, bool> aim, int longest = 3)
	{
		// path is the chain being built depth first; best keeps a copy of the best-scored chain so
		// far and stays null when no chain of three exists.
		List<MainTile> best = null, path = new List<MainTile>();
		int most = -1;
		Action walk = null;
		walk = () => {
			if (path.Count >= 3) {
				// Each aimed cell is worth 100 and the rows of the first three cells break ties: 2
				// aimed cells on rows 1, 2 and 3 score 206 and beat 1 aimed cell on rows 5, 6 and
				// 7 at 118. Equal scores keep the chain found first.
				int n = path.FindAll(t => aim(t)).Count * 100 + path[0].Y + path[1].Y + path[2].Y;
				if (n > most) { most = n; best = new List<MainTile>(path); }
				// A chain at the longest length is scored but not extended, which bounds the
				// search.
				if (path.Count == longest) return;
			}
			MainTile last = path.Count > 0 ? path[path.Count - 1] : null;
			foreach (MainTile t in TestGame.All(board)) {
				if (t == null || t.Hex == null || t.Type != MainTile.TileType.Matchable && t.Type != MainTile.TileType.MatchableSpecial || path.Contains(t)) continue;
				// The first cell may not be one the board keeps from removal; each later cell must
				// neighbour the last and share its colour, unless either is a joker.
				if (last == null ? board.IsPreventRemove(t.X, t.Y) : t.Param != last.Param && t.Param != Constants.TILE_PARAM_MATCHABLE_ANY && last.Param != Constants.TILE_PARAM_MATCHABLE_ANY || !board.AreTilesNeighbors(last, t)) continue;
				path.Add(t);
				walk();
				path.RemoveAt(path.Count - 1);
			}
		};
		walk();
		return best;
	}

	// Plays aimed chains until the goal is met or the moves given run out.
	bool Play(Func<bool> met, Func<MainTile, bool> aim, int moves, int longest = 3)
	{
		// Each move waits for the board to settle before dragging; the goal is checked before
		// every move and once more after the last, so a goal met by the final chain still counts.
		for (int i = 0; i < moves && !met(); i++) {
			TestGame.RunUntil(() => TestGame.Ready(board), 10);
			TestGame.Drag(board, Chain(aim, longest));
		}
		return met();
	}

	[Fact]
	public void DefeatBossMatchesNextToTheBossCostItsHealth()
	{
		Open(106);
		Assert.Equal("40 / 40", Text("Goals/progressText"));
		// The range 37 to 39 allows a loss of one to three health from one chain of three.
		Play(() => false, t => Next(t, Constants.MAIN_TILE_OBJECT_BOSS_S1), 1);
		int health = Goals.progressCurrent;
		Assert.InRange(health, 37, 39);
		Assert.Equal(health + " / 40", Text("Goals/progressText"));
		Assert.Equal(1, Count(Constants.MAIN_TILE_OBJECT_BOSS_S1));
	}

	[Fact]
	public void FeedSharkEveryFishMatchedNextToTheSharkFeedsIt()
	{
		Open(201);
		Play(() => false, t => Next(t, Constants.MAIN_TILE_OBJECT_SHARK), 1);
		Assert.InRange(Goals.progressCurrent, 1, 3);
		Assert.Equal(Goals.progressCurrent + " / 15", Text("Goals/progressText"));
	}

	[Fact]
	public void RescueBubbleFishOfItsColourNextToTheRisingBubbleFreeIt()
	{
		Open(202);
		MainObject bubble = board.GetMainObjectsById(Constants.MAIN_TILE_OBJECT_BUBBLE)[0];
		int row = bubble.BaseTile.Y;
		Play(() => false, t => t.Param == bubble.Param2 && Next(t, Constants.MAIN_TILE_OBJECT_BUBBLE), 1);
		// One chain beside the bubble lifts it one row, so its base tile's Y drops by one.
		Assert.Equal(row - 1, bubble.BaseTile.Y);
		Assert.True(Play(() => Goals.progressCurrent == 1, t => t.Param == bubble.Param2 && Next(t, Constants.MAIN_TILE_OBJECT_BUBBLE), 4));
		Assert.Equal("1 / 3", Text("Goals/progressText"));
		Assert.DoesNotContain(bubble, board.GetMainObjectsById(Constants.MAIN_TILE_OBJECT_BUBBLE));
	}

	[Fact]
	public void RescueMatchablesFishOfTheNetsColourNextToANetOpenIt()
	{
		Open(105);
		int nets = Count(Constants.MAIN_TILE_OBJECT_CAPTURED_MATCHABLE_STATIC) + Count(Constants.MAIN_TILE_OBJECT_CAPTURED_MATCHABLE_MOBILE);
		Assert.True(Play(() => Goals.progressCurrent == 1, t => t.Param == 3 && Next(t, Constants.MAIN_TILE_OBJECT_CAPTURED_MATCHABLE_STATIC, Constants.MAIN_TILE_OBJECT_CAPTURED_MATCHABLE_MOBILE), 28, 6));
		Assert.Equal(nets - 1, Count(Constants.MAIN_TILE_OBJECT_CAPTURED_MATCHABLE_STATIC) + Count(Constants.MAIN_TILE_OBJECT_CAPTURED_MATCHABLE_MOBILE));
		Assert.Equal("1 / 4", Text("Goals/progressText"));
	}

	[Fact]
	public void MoveItemsDownASheepBroughtToTheBottomIsTaken()
	{
		Open(104);
		Func<MainTile, bool> below = t => {
			// Aims at cells whose neighbour at Y minus 1 holds a sheep or pig; lower Y is higher
			// on the board, as the rising bubble shows.
			MainTile a = board.GetMainTile(t.X, t.Y - 1);
			return a != null && (a.Object.Id == Constants.MAIN_TILE_OBJECT_SHEEP || a.Object.Id == Constants.MAIN_TILE_OBJECT_PIG);
		};
		Assert.True(Play(() => Collected(Constants.MAIN_TILE_OBJECT_SHEEP) == 1, below, 15));
		Assert.Equal("3", Text("Goals/Goal1/amountText"));
	}

	[Fact]
	public void CollectCoralTurtleAndAnemoneGoByMatchesNextToThemAndIceBreaksUnderAChain()
	{
		Open(103);
		List<MainTile> chain = Chain(t => board.IsPreventRemove(t.X, t.Y));
		// The iced cell the chain passes through; Chain keeps ice out of the first cell only, so
		// ice can lie later in the chain.
		MainTile iced = chain.Find(t => board.IsPreventRemove(t.X, t.Y));
		MainObject fish = iced.Object;
		TestGame.Drag(board, chain);
		Assert.False(board.IsPreventRemove(iced.X, iced.Y));
		Assert.Contains(TestGame.All(board), t => t != null && t.Object == fish);

		Assert.True(Play(() => Collected(Constants.MAIN_TILE_OBJECT_CORAL) > 0 && Collected(Constants.MAIN_TILE_OBJECT_TURTLE) > 0 && Collected(Constants.MAIN_TILE_OBJECT_ANEMONE) > 0,
			t => Next(t, Constants.MAIN_TILE_OBJECT_CORAL, Constants.MAIN_TILE_OBJECT_TURTLE, Constants.MAIN_TILE_OBJECT_ANEMONE), 12));
	}

	[Fact]
	public void CollectJokerFishSwimsTheTutorialsMovesAndACageLetsOutItsAnemone()
	{
		Open(204, false);
		// Without a booster the tutorial runs. The joker starts at column 2, row 3, the tutorial
		// creature is clicked away, and each chain in column 6 moves the joker down one row.
		MainObject joker = board.GetMainTile(2, 3).Object;
		Assert.Equal(Constants.MAIN_TILE_OBJECT_JOKER_FISH, joker.Id);
		TestGame.Click("NormalGame/TopLeft/BoardInit/Board/Shake/TutorialHighlights/TutorialCreature(Clone)/colliderBg");
		Play(() => false, t => t.X == 6, 1);
		Assert.Equal(4, joker.BaseTile.Y);
		Play(() => false, t => t.X == 6, 1);
		Assert.Equal(5, joker.BaseTile.Y);

		Assert.True(Play(() => Collected(Constants.MAIN_TILE_OBJECT_JOKER_FISH) > 0 && Collected(Constants.MAIN_TILE_OBJECT_ANEMONE) > 0,
			t => t.Param == Constants.TILE_PARAM_MATCHABLE_ANY || Next(t, Constants.MAIN_TILE_OBJECT_CAGE, Constants.MAIN_TILE_OBJECT_ANEMONE), 20, 5));
	}
}
