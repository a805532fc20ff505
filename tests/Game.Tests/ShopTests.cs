/*
 * Starts the map offline with default data and checks coin packs, the starter pack offer and the
 * free-coins video by clicking through their windows. GoogleIAPMgr is told whether each purchase
 * is paid. Purchases are checked through coins, lives, stats and the IAPBought actions queued in
 * the local history.
 */
using UnityEngine;
using Xunit;

// The coin shop, the starter pack offer and the free-coins video on the map scene's table, bought
// through the billing stand-in.
[Collection("Player state")]
public class ShopTests : GameTest
{
	public ShopTests() : base(offline: true)
	{
		TestGame.OnMap(Prefs, GameData.Default());
	}

	[Fact]
	public void OnlyAPaidPackIsCreditedOnceAndRunsTheShopCallback()
	{
		// closed counts calls of the window's close callback, which runs whether or not the pack
		// was paid.
		int coins = GameManager.Instance.Coins, closed = 0;
		Constants.IapItem pack = GameUtils.GetIAP(3);
		// What UnlockWindow does without enough coins; the window closes as a pack is bought, paid or not.
		for (int paid = 0; paid < 2; paid++) {
			EventManager.Instance.QueueEvent(new WindowEvent("BuyCoinsWindow", "Show", "unlock", (obj) => closed++));
			EngineHost.RunFrames(2);
			Assert.Equal("$4.99", TestGame.Text("BuyCoinsWindow/Coins3/costText"));
			GoogleIAPMgr.Instance.answerPaid = paid == 1;
			TestGame.Click("BuyCoinsWindow/Coins3", 2);
			Assert.Equal(paid + 1, closed);
			// The first pass is unpaid and credits nothing; the second credits the pack once.
			Assert.Equal(coins + paid * (pack.amount + pack.free), GameManager.Instance.Coins);
		}
		Assert.Equal(pack.amount + pack.free, GameManager.Instance.Stats.coinsBought);
		// Only the paid purchase is queued, tagged with the window's referrer and marked as the
		// first purchase.
		ActionData bought = Assert.Single(MobilePrefs.Instance.LocalHistory, a => a.stringParam1 == "IAPBought");
		Assert.Contains("\"referrer\":\"unlock\"", bought.stringParam2);
		Assert.Contains("\"firstPurchase\":true", bought.stringParam2);
	}

	[Fact]
	public void StarterPackOfferStartsWithoutLivesAndRunsItsClock()
	{
		GameManager.Instance.LastLifeTime = Utils.GetUnixTimestamp();
		GameManager.Instance.Lives = 0;
		// A player who has bought coins gets no starter pack (-1); one who has not gets it waiting
		// at 0, and GetGift later starts its clock.
		GameManager.Instance.Stats.coinsBought = 1;
		GUIUtils.CheckStarterPackLives();
		Assert.Equal(-1, GameManager.Instance.StarterPack);
		GameManager.Instance.Stats.coinsBought = 0;
		GUIUtils.CheckStarterPackLives();
		Assert.Equal(0, GameManager.Instance.StarterPack);

		EngineHost.Click("LivesCoinsBar/BuyCoins");
		EngineHost.RunFrames(2);
		EngineHost.Click("BuyCoinsWindow/giftCont/GetGift");
		EngineHost.RunFrames(2);
		Assert.True(GameManager.Instance.StarterPack > 0);
		Assert.StartsWith("Ends in ", TestGame.Text("StarterPackWindow/timeLeftText"));

		GoogleIAPMgr.Instance.answerPaid = true;
		EngineHost.Click("StarterPackWindow/Buy");
		EngineHost.RunFrames(2);
		Assert.Equal(GameUtils.GetMAX_LIVES(), GameManager.Instance.Lives);
		Assert.Equal(-1, GameManager.Instance.StarterPack);
		Assert.Contains(MobilePrefs.Instance.LocalHistory, a => a.stringParam1 == "IAPBought" && a.stringParam2.Contains("\"firstPurchase\":true"));
	}

	[Fact]
	public void FreeCoinsVideoCreditsItsGift()
	{
		int coins = GameManager.Instance.Coins;
		EngineHost.Click("LivesCoinsBar/BuyCoins");
		EngineHost.RunFrames(2);
		EngineHost.Click("BuyCoinsWindow/FreeCoins");
		EngineHost.RunFrames(2);
		EngineHost.Click("EarnGiftsWindow/WatchVideo");
		EngineHost.RunFrames(2);

		// The video's gift is 20 coins, and the window's content moves off y 0.
		Assert.Equal(coins + 20, GameManager.Instance.Coins);
		Assert.NotEqual(0, EngineHost.Find("EarnGiftsWindow/contentsWatch").transform.localPosition.y);
	}
}
