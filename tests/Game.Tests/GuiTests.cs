using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Buying a coin pack through the billing stand-in, a window's open count and close callback, and
// the play gate on lives.
[Collection("Player state")]
public class GuiTests : IDisposable
{
	string prefs = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");

	public GuiTests()
	{
		EngineHost.PrefsPath = prefs;
	}

	public void Dispose()
	{
		GoogleIAPMgr.Instance.answerPaid = false;
		File.Delete(prefs);
	}

	[Fact]
	public void CoinPackIsCreditedOnlyWhenPaid()
	{
		Constants.IapItem pack = Constants.getIAP_ITEMS().Values.First(i => i.type == Constants.IAP_TYPE_COINS && i.free > 0);
		GameManager.Instance.Coins = 100;

		GUIUtils.PurchaseIAP(pack.id);
		Assert.Equal(100, GameManager.Instance.Coins);

		GoogleIAPMgr.Instance.answerPaid = true;
		GUIUtils.PurchaseIAP(pack.id);
		Assert.Equal(100 + pack.amount + pack.free, GameManager.Instance.Coins);
	}

	[Fact]
	public void WindowCountsOnceAndRunsItsCloseCallback()
	{
		GUIWindowHorizontal.ClearWindowsOpen();
		new GameObject("TestWindow").AddComponent<GUIWindowHorizontal>();
		int closed = 0;

		EventManager.Instance.TriggerEvent(new WindowEvent("TestWindow", "Show", "test", (obj) => closed++));
		EventManager.Instance.TriggerEvent(new WindowEvent("TestWindow", "Show"));
		Assert.Equal(1, GUIWindowHorizontal.WINDOWS_OPEN);
		Assert.Equal(0, closed);

		EventManager.Instance.TriggerEvent(new WindowEvent("TestWindow", "Hide"));
		Assert.Equal(0, GUIWindowHorizontal.WINDOWS_OPEN);
		Assert.Equal(1, closed);
	}

	[Fact]
	public void CanPlayLevelRefusesWithoutLives()
	{
		GameManager.Instance.LastLifeTime = Utils.GetUnixTimestamp();
		GameManager.Instance.Lives = 0;
		Assert.False(GUIUtils.CanPlayLevel());

		GameManager.Instance.Lives = 1;
		Assert.True(GUIUtils.CanPlayLevel());
	}
}
