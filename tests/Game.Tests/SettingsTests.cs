using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The settings window on the first start's tutorial board, quitting a level from it, the push and rate
// questions after won levels, and the new-levels e-mail, against the server stand-in on 127.0.0.1.
[Collection("Player state")]
public class SettingsTests : GameTest
{
	const string Seed = "{\"serverParams\":{\"showRateFromLevel\":[102],\"showRateLevelsWonSession\":[2],\"notificationsAskLevel\":[103]}}";

	public SettingsTests() : base(Seed)
	{
		// levelsWonSession is static, so wins from earlier tests in the same process would count
		// toward the rate question; it is set back to 0 before the first start.
		typeof(GUIUtils).GetField("levelsWonSession", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
		Start();
	}

	// A start of the game on the prefs file as it stands, up to the tutorial board in play.
	void Start()
	{
		TestGame.Start(Prefs);
		EngineHost.RunFrames(30);
	}

	[Fact]
	public void MusicTurnedOffIsSentAndKeptAfterARestart()
	{
		TestGame.Click("NormalGame/BoardTopBar/Settings");
		// 0.456 is 45.6 on a 0 to 100 scale, and after the restart it reads back as 46.
		EngineHost.Find("SettingsWindow/musicScrollbar").GetComponent<tk2dUIScrollbar>().Value = 0.456f;
		TestGame.Click("SettingsWindow/Music", 0);
		TestGame.Click("SettingsWindow/Close");
		Assert.False(TestGame.Shown("SettingsWindow"));
		// Waiting until the server holds music off shows the change sent on close has arrived
		// before the restart reads the prefs again.
		TestGame.RunUntil(() => false.Equals(((Dictionary<string, object>)TestGame.ServerData(server)["settings"])["music"]), 10);

		Start();
		GameDataSettings settings = GameManager.Instance.Settings;
		Assert.False(settings.music);
		Assert.Equal(46, settings.musicValue);
		Assert.True(settings.sounds);
	}

	[Fact]
	public void QuittingALevelFromSettingsReturnsToTheMapWithTheLifeSpent()
	{
		TestGame.Click("NormalGame/BoardTopBar/Settings");
		TestGame.Click("SettingsWindow/Game/RestartGame");
		Assert.True(TestGame.Shown("SelectLevel"));
		// The 300 frames give the transition time to load the level's board before its settings
		// button is clicked.
		TestGame.Click("SelectLevel/Play", 300);
		TestGame.Click("NormalGame/BoardTopBar/Settings");
		Assert.True(TestGame.Shown("SettingsWindow"));

		// In a level only the quit and restart texts of the settings are on screen.
		string[] texts = EngineHost.Screen().Split('\n').Where(l => l.StartsWith("SettingsWindow/") && l.Contains("/text ")).ToArray();
		Assert.Equal(new[] { "Quit Level 1", "Restart Level 1" }, texts.Select(l => l.Substring(l.IndexOf("text: ") + 6)));

		TestGame.Click("SettingsWindow/Game/QuitGame");
		Assert.False(TestGame.Shown("SettingsWindow"));
		Assert.False(GameUtils.GameActive);
		// Quitting costs the life the level was started with.
		Assert.Equal(GameUtils.GetMAX_LIVES() - 1, GameManager.Instance.Lives);
	}

	[Fact]
	public void PushThenRateQuestionsFollowWonLevels()
	{
		TestGame.Win(101);
		Assert.False(TestGame.Shown("PushNotificationsWindow") || TestGame.Shown("ModalRateDialog"));
		// Level 103 reached: the push question, not asked again at the same level.
		TestGame.Win(102);
		Assert.True(TestGame.Shown("PushNotificationsWindow"));
		Assert.All(new[] { "titleText", "descriptionText", "buttonText" }, t => Assert.NotEmpty(TestGame.Text("PushNotificationsWindow/" + t)));
		Assert.False(TestGame.Shown("ModalRateDialog"));
		TestGame.Click("PushNotificationsWindow/CloseForNow");
		// With the push question closed for now, winning 102 again brings the rate question
		// instead.
		TestGame.Win(102);
		Assert.False(TestGame.Shown("PushNotificationsWindow"));
		Assert.True(TestGame.Shown("ModalRateDialog"));

		TestGame.Click("ModalRateDialog/BadCallback");
		Assert.True(TestGame.Shown("RateNoDialog"));
		TestGame.Click("RateNoDialog/FeedbackCallback");
		Assert.False(TestGame.Shown("RateNoDialog") || TestGame.Shown("ModalRateDialog"));
		// Turning down the rating and sending feedback disables only the rate popup.
		Assert.False(MobilePrefs.Instance.RatePopupEnabled);
		Assert.True(MobilePrefs.Instance.PushPopupEnabled);
	}

	[Fact]
	public void OnlyAnEmailWithAnAtSignIsSent()
	{
		// Offered only once every level is cleared.
		TestGame.Click("Map/NewLevelsEnterEmail/Cont");
		Assert.False(TestGame.Shown("NewLevelsNotifyEmailWindow"));
		foreach (Constants.Level level in Constants.getLEVELSList()) {
			LevelData ld = GameManager.Instance.GetLevel(level.id);
			ld.stars = 3;
			GameManager.Instance.UpdateLevel(ld);
		}
		EventManager.Instance.QueueEvent(new ValueUpdateEvent(ValueUpdateEvent.MAP));
		EngineHost.RunFrames(1);
		// The window object is there before it is shown, because Shown only checks its position,
		// so its input can be fetched now and filled in later.
		tk2dUITextInput input = EngineHost.Find("NewLevelsNotifyEmailWindow/searchText").GetComponent<tk2dUITextInput>();

		TestGame.Click("Map/NewLevelsEnterEmail/Cont");
		Assert.True(TestGame.Shown("NewLevelsNotifyEmailWindow"));
		Assert.Equal("", input.Text);
		// An empty address closes the window but stores no email.
		TestGame.Click("NewLevelsNotifyEmailWindow/Accept");
		Assert.False(TestGame.Shown("NewLevelsNotifyEmailWindow"));
		Assert.Equal("", GameManager.Instance.Email);

		TestGame.Click("Map/NewLevelsEnterEmail/Cont");
		input.Text = "pat@example.com";
		TestGame.Click("NewLevelsNotifyEmailWindow/Accept");
		Assert.Equal("pat@example.com", GameManager.Instance.Email);
		TestGame.RunUntil(() => "pat@example.com".Equals(TestGame.ServerData(server)["email"]), 10);
	}
}
