/*
 * Sets up a returning player with chosen lives and last-life time, opens level 105's select window
 * from the map, and checks Play, the boosters, and the lives bar's count and timer. HandleEvent
 * records each window shown so tests can see what Play opened.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Level 105 chosen on the map of a returning player (levels 101-104 done, two +3 moves boosters) and
// the lives bar, on the real scene tables against the server stand-in on 127.0.0.1.
[Collection("Player state")]
public class SelectLevelTests : GameTest, IEventListener
{
	readonly List<WindowEvent> shown = new List<WindowEvent>();

	void IEventListener.HandleEvent(IEvent e)
	{
		if (((WindowEvent)e).action == "Show") shown.Add((WindowEvent)e);
	}

	/// <summary>
	/// lastLifeTime is the time the life timer counts from, on the scale of Utils.GetUnixTimestamp.
	/// </summary>
	void Start(int lives, int lastLifeTime)
	{
		GameData d = GameData.Default();
		d.tutorials.AddRange(new[] { 101, 102, 103, 104, 105 });
		for (int i = 101; i <= 104; i++) d.levels.Add(new LevelData(i, 2, 1000, 1));
		d.mapRescueLevels.Add(104);
		d.powerups.Add(new PowerupData(Constants.POWERUP_TURNS3_BOOSTER, 2));
		d.lives = lives;
		d.lastLifeTime = lastLifeTime;
		TestGame.Start(Prefs, d);
		EventManager.Instance.AddListener(this, "WindowEvent");
		EngineHost.Click("Map/Level105/MapLevel(Clone)");
		EngineHost.RunFrames(30);
	}

	static string Bar(string text)
	{
		return TestGame.Text("LivesCoinsBar/" + text);
	}

	[Fact]
	public void PlaySpendsALifeAndTheBoosterAndStartsTheLevel()
	{
		Start(Constants.MAX_LIVES, 0);
		Assert.Equal(("5", "Full"), (Bar("livesText"), Bar("timeText")));
		EngineHost.Click("SelectLevel/Booster7");
		EngineHost.Click("SelectLevel/Play");
		// Waits up to 1200 frames, one at a time, for the game scene to load.
		for (int i = 0; i < 1200 && EngineHost.Find("NormalGame") == null; i++) EngineHost.RunFrames(1);

		Assert.NotNull(EngineHost.Find("NormalGame"));
		// Play takes a life, 5 down to 4, and one of the two boosters.
		Assert.Equal((4, 1), (GameManager.Instance.Lives, GameManager.Instance.GetPowerup(Constants.POWERUP_TURNS3_BOOSTER).amount));
		Assert.Equal(new List<int> { Constants.POWERUP_TURNS3_BOOSTER }, NormalBoardInit.POWERUPS);
		Assert.Equal("4", Bar("livesText"));
		// The life timer has just started, so it reads 30:00 or a few seconds less.
		Assert.Matches("^(30:00|29:5[0-9])$", Bar("timeText"));
	}

	[Fact]
	public void PlayWithoutLivesOffersTheStarterPackOrAskingFriends()
	{
		Start(0, Utils.GetUnixTimestamp());
		EngineHost.Click("SelectLevel/Play");
		EngineHost.RunFrames(120);
		Assert.Contains(shown, e => e.name == "StarterPackWindow");

		// With the starter pack off and coins already bought, Play offers asking friends for lives
		// instead, and the level does not start.
		GameManager.Instance.StarterPack = -1;
		GameManager.Instance.Stats.coinsBought = 100;
		shown.Clear();
		EngineHost.Click("SelectLevel/Play");
		EngineHost.RunFrames(120);
		Assert.Equal((int)SendMessageWindow.MessageType.AskLives, shown.Find(e => e.name == "SendMessageWindow").param);
		Assert.DoesNotContain(shown, e => e.name == "Transition");
		Assert.Null(EngineHost.Find("NormalGame"));
		Assert.Equal(0, GameManager.Instance.Lives);
	}

	[Fact]
	public void ALifeComesBackOnTheBarAfterTheUpdateTime()
	{
		Start(3, Utils.GetUnixTimestamp() - 100);
		Assert.Equal("3", Bar("livesText"));
		// A timer started 100 seconds back reads near 28:20.
		Assert.Matches("^28:[12][0-9]$", Bar("timeText"));

		int last = GameManager.Instance.LastLifeTime;
		// Backdating by one period gives one life on the next update and moves LastLifeTime
		// forward a period, back to last.
		GameManager.Instance.LastLifeTime = last - Constants.LIVES_UPDATE_TIME;
		EngineHost.RunFrames(61);
		Assert.Equal("4", Bar("livesText"));
		Assert.Equal(last, GameManager.Instance.LastLifeTime);

		// Long away: one life a period, up to the maximum only.
		GameManager.Instance.LastLifeTime = last - 100 * Constants.LIVES_UPDATE_TIME;
		EngineHost.RunFrames(61);
		Assert.Equal(("5", "Full"), (Bar("livesText"), Bar("timeText")));
	}

	// A transition shown at once, without its slide, still loads the level and starts the board.
	[Fact]
	public void TransitionWithoutAnimationStartsTheLevel()
	{
		Start(Constants.MAX_LIVES, 0);
		NormalBoardInit.LEVEL = 105;
		// The false argument shows the transition without its slide; level 105 is set first
		// because the board reads it from NormalBoardInit.LEVEL.
		EventManager.Instance.TriggerEvent(new WindowEvent("Transition", "Show", false, 1, 0));
		TestGame.RunUntil(() => EngineHost.Find("NormalGame") != null && TestGame.Ready(TestGame.Board), 20);
	}
}
