using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The settings window on the first start's tutorial board, quitting a level from it, the push and rate
// questions after won levels, and the new-levels e-mail, against the server stand-in on 127.0.0.1.
[Collection("Player state")]
public class SettingsTests : IDisposable
{
	const string Seed = "{\"serverParams\":{\"showRateFromLevel\":[102],\"showRateLevelsWonSession\":[2],\"notificationsAskLevel\":[103]}}";

	readonly string dir = Path.Combine(Path.GetTempPath(), "settings-" + Path.GetRandomFileName());
	readonly GameServer.Server server;

	public SettingsTests()
	{
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, "seed.json"), Seed);
		server = new GameServer.Server(Path.Combine(dir, "seed.json"));
		server.Start();
		Config.APP_URL = server.Url;
		EngineHost.PrefsPath = Path.Combine(dir, "prefs.json");
		typeof(GUIUtils).GetField("levelsWonSession", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
		Start();
	}

	public void Dispose()
	{
		EngineHost.Reset();
		server.Stop();
		Directory.Delete(dir, true);
	}

	// A start of the game on the prefs file as it stands, up to the tutorial board in play.
	static void Start()
	{
		EngineHost.Reset();
		typeof(MobilePrefs).GetField("s_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		typeof(GameManager).GetField("s_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		EngineHost.LoadScene("init");
		RunUntil(() => EngineHost.Find("InitScript") == null, 20);
		EngineHost.RunFrames(30);
	}

	static bool RunUntil(Func<bool> done, float seconds)
	{
		for (int i = 0; i < seconds * 60 && !done(); i++) {
			EngineHost.RunFrames(1);
		}
		return done();
	}

	static void Click(string path, int frames = 30)
	{
		Assert.True(EngineHost.Click(path), path);
		EngineHost.RunFrames(frames);
	}

	static bool Shown(string window)
	{
		return EngineHost.Find(window).transform.position.x == GUIManager.Instance.VirtualWidth / 2;
	}

	Dictionary<string, object> ServerData()
	{
		return (Dictionary<string, object>)Json.Deserialize(server.PlayerData(MobilePrefs.Instance.UserId));
	}

	static void Win(int levelId)
	{
		WindowEvent show = new WindowEvent("LevelDone", "Show");
		show.obj = new LevelDoneWindowScript.LevelDoneInfo { levelId = levelId, score = 1000, stars = 3 };
		EventManager.Instance.QueueEvent(show);
		EngineHost.RunFrames(30);
		Click("NormalGame/LevelDone/Continue");
	}

	[Fact]
	public void MusicTurnedOffIsSentAndKeptAfterARestart()
	{
		Click("NormalGame/BoardTopBar/Settings");
		EngineHost.Find("SettingsWindow/musicScrollbar").GetComponent<tk2dUIScrollbar>().Value = 0.456f;
		Click("SettingsWindow/Music", 0);
		Click("SettingsWindow/Close");
		Assert.False(Shown("SettingsWindow"));
		Assert.True(RunUntil(() => false.Equals(((Dictionary<string, object>)ServerData()["settings"])["music"]), 10));

		Start();
		GameDataSettings settings = GameManager.Instance.Settings;
		Assert.False(settings.music);
		Assert.Equal(46, settings.musicValue);
		Assert.True(settings.sounds);
	}

	[Fact]
	public void QuittingALevelFromSettingsReturnsToTheMapWithTheLifeSpent()
	{
		Click("NormalGame/BoardTopBar/Settings");
		Click("SettingsWindow/Game/RestartGame");
		Assert.True(Shown("SelectLevel"));
		Click("SelectLevel/Play", 300);
		Click("NormalGame/BoardTopBar/Settings");
		Assert.True(Shown("SettingsWindow"));

		Click("SettingsWindow/Game/QuitGame");
		Assert.False(Shown("SettingsWindow"));
		Assert.False(GameUtils.GameActive);
		Assert.Equal(GameUtils.GetMAX_LIVES() - 1, GameManager.Instance.Lives);
	}

	[Fact]
	public void PushThenRateQuestionsFollowWonLevels()
	{
		Win(101);
		Assert.False(Shown("PushNotificationsWindow") || Shown("ModalRateDialog"));
		// Level 103 reached: the push question, not asked again at the same level.
		Win(102);
		Assert.True(Shown("PushNotificationsWindow"));
		Assert.False(Shown("ModalRateDialog"));
		Click("PushNotificationsWindow/CloseForNow");
		Win(102);
		Assert.False(Shown("PushNotificationsWindow"));
		Assert.True(Shown("ModalRateDialog"));

		Click("ModalRateDialog/BadCallback");
		Assert.True(Shown("RateNoDialog"));
		Click("RateNoDialog/FeedbackCallback");
		Assert.False(Shown("RateNoDialog") || Shown("ModalRateDialog"));
		Assert.False(MobilePrefs.Instance.RatePopupEnabled);
		Assert.True(MobilePrefs.Instance.PushPopupEnabled);
	}

	[Fact]
	public void OnlyAnEmailWithAnAtSignIsSent()
	{
		// Offered only once every level is cleared.
		Click("Map/NewLevelsEnterEmail/Cont");
		Assert.False(Shown("NewLevelsNotifyEmailWindow"));
		foreach (Constants.Level level in Constants.getLEVELSList()) {
			LevelData ld = GameManager.Instance.GetLevel(level.id);
			ld.stars = 3;
			GameManager.Instance.UpdateLevel(ld);
		}
		EventManager.Instance.QueueEvent(new ValueUpdateEvent(ValueUpdateEvent.MAP));
		EngineHost.RunFrames(1);
		tk2dUITextInput input = EngineHost.Find("NewLevelsNotifyEmailWindow/searchText").GetComponent<tk2dUITextInput>();

		Click("Map/NewLevelsEnterEmail/Cont");
		Assert.True(Shown("NewLevelsNotifyEmailWindow"));
		Assert.Equal("", input.Text);
		Click("NewLevelsNotifyEmailWindow/Accept");
		Assert.False(Shown("NewLevelsNotifyEmailWindow"));
		Assert.Equal("", GameManager.Instance.Email);

		Click("Map/NewLevelsEnterEmail/Cont");
		input.Text = "pat@example.com";
		Click("NewLevelsNotifyEmailWindow/Accept");
		Assert.Equal("pat@example.com", GameManager.Instance.Email);
		Assert.True(RunUntil(() => "pat@example.com".Equals(ServerData()["email"]), 10));
	}
}
