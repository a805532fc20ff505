/*
 * Opens level 206 for a player with levels 101 to 205 won and 500 coins, then drives powerup
 * buying and use through clicks and through pointer presses mapped by the board's camera. Blast
 * gives the cells a bomb should clear, and the tests compare board objects before and after.
 * Coins, bomb counts, the saved game data and the local action history are checked after each
 * step.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Powerups in a level without a tutorial (206) of a returning player: buying one from the powerup
// bar, aiming and using it, the coin shop when coins run short, boosters at the start and the cancel
// button of a long chain.
[Collection("Player state")]
public class PowerupTests : GameTest
{
	GameBoard board;

	public PowerupTests() : base(offline: true)
	{
		GameData d = GameData.Default();
		foreach (int id in new[] { 101, 102, 103, 104, 105, 106, 201, 202, 203, 204, 205 }) d.levels.Add(new LevelData(id, 3, 9000, 1));
		d.tutorials.AddRange(new[] { 101, 102, 103, 104, 105, 106, 201, 202, 204 });
		d.coins = 500;
		TestGame.OnMap(Prefs, d);
	}

	// As the transition opens a level; the seed fixes its pieces.
	void Open(params int[] boosters)
	{
		// Set before TestGame.Open; the level takes its starting boosters from this static list.
		NormalBoardInit.POWERUPS = new List<int>(boosters);
		board = TestGame.Open(206, 400);
	}

	static string Turns { get { return TestGame.Text("NormalGame/BoardTopBar/turnsText"); } }

	static bool Shown(string path) { return EngineHost.Find(path).active; }

	void Press(MainTile t, bool down)
	{
		// In screen pixels through the board's camera (this scene table has no main camera).
		Vector3 p = EngineHost.Find("NormalGame/BoardCamera").GetComponent<Camera>().WorldToScreenPoint(TestGame.WorldPosition(board, t));
		// Moves the pointer there and presses or releases it, then runs one frame so the board
		// sees the change.
		EngineHost.SetPointer(p.x, p.y, down, false);
		EngineHost.RunFrames(1);
	}

	// The hexes a bomb on t reaches: t, its six neighbours and four hexes two steps out.
	List<MainTile> Blast(MainTile t)
	{
		List<HexTile> hexes = t.Hex.GetNeighbors(null, true);
		hexes.AddRange(new[] { t.Hex, t.Hex.GetTileInDirection(HexTile.Direction.Top, 2), t.Hex.GetTileInDirection(HexTile.Direction.Bot, 2),
			t.Hex.GetTileInVirtualDirection(HexTile.VirtualDirection.Left, 2), t.Hex.GetTileInVirtualDirection(HexTile.VirtualDirection.Right, 2) });
		// Two-step hexes that fall off the board come back null and are dropped, so a cell near
		// the edge gives fewer than 11 cells.
		return hexes.FindAll(h => h != null).ConvertAll(h => board.GetMainTile(h.X, h.Y));
	}

	[Fact]
	public void BoughtBombAimedOnTheBoardBlastsItsPiecesAndCostsCoinsAndOneBomb()
	{
		Open();
		string turns = Turns;
		EngineHost.Click("NormalGame/PowerupsListBar/PowerupListItem1");
		EngineHost.RunFrames(2);
		EngineHost.Click("BuyPowerupWindow/Buy");
		EngineHost.RunFrames(5);
		// 500 coins less the bomb's price of 90 leaves 410, and the buy adds three bombs to none.
		Assert.Equal((410, 3), (GameManager.Instance.Coins, GameManager.Instance.GetPowerup(Constants.POWERUP_BOMB).amount));
		Assert.True(Shown("NormalGame/PowerupBar/mainCont"));

		// A cell whose whole blast of 11 holds plain pieces, so every object that is cleared is
		// one the bomb hit.
		MainTile target = TestGame.All(board).Find(t => Blast(t).Count == 11 && Blast(t).TrueForAll(b => b.Object.Id == Constants.MAIN_TILE_OBJECT_MATCHABLE));
		HashSet<MainObject> blasted = new HashSet<MainObject>(Blast(target).ConvertAll(b => b.Object));
		HashSet<MainObject> gone = new HashSet<MainObject>(TestGame.All(board).ConvertAll(t => t.Object));
		Press(target, true);
		Press(target, false);
		EngineHost.RunFrames(300);

		// gone ends up as the objects no longer on the board, which must match the blast exactly.
		gone.ExceptWith(TestGame.All(board).ConvertAll(t => t.Object));
		Assert.True(blasted.SetEquals(gone));
		Assert.Equal(turns, Turns);
		Assert.False(Shown("NormalGame/PowerupBar/mainCont"));
		GameData saved = GameData.Deserialize(Json.Deserialize(MobilePrefs.Instance.GameDataString));
		// The saved copy shows one bomb spent, coins unchanged since the buy, and one powerup use
		// counted.
		Assert.Equal((410, 2, 1), (saved.coins, saved.powerups.Find(p => p.id == Constants.POWERUP_BOMB).amount, saved.stats.PowerupsUsed));
		foreach (int action in new[] { Constants.ACTION_POWERUP_BOUGHT, Constants.ACTION_POWERUP_USED })
			Assert.Single(MobilePrefs.Instance.LocalHistory, a => a.action == action && a.intParam1 == Constants.POWERUP_BOMB);
	}

	[Fact]
	public void ShortOfCoinsTheShopBuysFirstAndACancelledAimSpendsNothing()
	{
		GameManager.Instance.Coins = 50;
		Open();
		EngineHost.Click("NormalGame/PowerupsListBar/PowerupListItem1");
		EngineHost.RunFrames(2);
		EngineHost.Click("BuyPowerupWindow/Buy");
		EngineHost.RunFrames(2);
		Assert.Equal(0, GameManager.Instance.GetPowerup(Constants.POWERUP_BOMB).amount);

		// The paid pack closes the shop, whose callback buys the bomb.
		GoogleIAPMgr.Instance.answerPaid = true;
		EngineHost.Click("BuyCoinsWindow/Coins3");
		EngineHost.RunFrames(5);
		Constants.IapItem pack = GameUtils.GetIAP(3);
		// 50 coins plus the pack and its free coins, less the bomb's 90, after the shop's callback
		// bought three bombs.
		Assert.Equal((50 + pack.amount + pack.free - 90, 3), (GameManager.Instance.Coins, GameManager.Instance.GetPowerup(Constants.POWERUP_BOMB).amount));
		Assert.True(Shown("NormalGame/PowerupBar/mainCont"));

		EngineHost.Click("NormalGame/PowerupBar/mainCont/Cancel");
		EngineHost.RunFrames(5);
		Assert.False(Shown("NormalGame/PowerupBar/mainCont"));
		Assert.Equal(3, GameManager.Instance.GetPowerup(Constants.POWERUP_BOMB).amount);
		bool play = false;
		// The board answers through the callback whether a powerup may be picked again, which is
		// true after the cancel.
		EventManager.Instance.TriggerEvent(new BoardEvent("CanAddPowerup", 0, r => play = r));
		Assert.True(play);
	}

	[Fact]
	public void RocketComboBoosterStartsTheBoardWithBothRockets()
	{
		Open(Constants.POWERUP_ROCKET_COMBO_BOOSTER);
		List<MainObject.ObjectEffect> effects = TestGame.All(board).FindAll(t => t.Object.EffectType != MainObject.ObjectEffect.None).ConvertAll(t => t.Object.EffectType);
		// Sorted so the check does not depend on where the rockets landed.
		effects.Sort();
		Assert.Equal(new List<MainObject.ObjectEffect> { MainObject.ObjectEffect.Cross, MainObject.ObjectEffect.TripleLineTop }, effects);
	}

	[Fact]
	public void ChainOfSixShowsTheCancelButtonThatCallsTheMatchOff()
	{
		Open();
		string turns = Turns;
		List<MainTile> chain = TestGame.Chain(board, 6);
		Assert.NotNull(chain);
		MainObject first = chain[0].Object;
		Transform button = EngineHost.Find("NormalGame/CancelMatch").transform;
		// The button stays at scale 0 through the first five presses; the check before the sixth
		// press proves it.
		for (int i = 0; i < 6; i++) {
			Assert.Equal(0, button.localScale.x);
			Press(chain[i], true);
		}
		EngineHost.RunFrames(30);
		Assert.Equal(1, button.localScale.x);

		EngineHost.Click("NormalGame/CancelMatch");
		// Releasing the pointer away from the chain ends the drag, and the turns and the first
		// piece stay as they were.
		EngineHost.SetPointer(0, 0, false);
		EngineHost.RunFrames(60);
		Assert.Equal(0, button.localScale.x);
		Assert.Equal(turns, Turns);
		Assert.Same(first, chain[0].Object);
	}
}
