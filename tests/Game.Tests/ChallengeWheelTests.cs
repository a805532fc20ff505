using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The daily challenge and the prize wheel on the real scene tables against the server stand-in:
// progress from a played level up to the reward, expiry, and a spin after the ads stand-in's video.
[Collection("Player state")]
public class ChallengeWheelTests : GameTest, IEventListener
{
	readonly List<WindowEvent> events = new List<WindowEvent>();

	void IEventListener.HandleEvent(IEvent e)
	{
		events.Add((WindowEvent)e);
	}

	// The mobile start: a new player lands on the first level's board, one past its tutorial on the map.
	void Start(bool returning)
	{
		GameData d = GameData.Default();
		d.tutorials.Add(Constants.FIRST_LEVEL);
		TestGame.Start(Prefs, returning ? d : null);
		EngineHost.RunFrames(120);
		EventManager.Instance.AddListener(this, "WindowEvent");
	}

	static DailyChallengeItem Task(int type, int paramType, int paramProgress)
	{
		return new DailyChallengeItem { type = type, paramType = paramType, paramProgress = paramProgress };
	}

	// What the player holds of a reward of this kind.
	static int Held(int type, int param)
	{
		return type == Constants.REWARD_COINS ? GameManager.Instance.Coins
			: type == Constants.REWARD_LIVES ? GameManager.Instance.Lives : GameManager.Instance.GetPowerup(param).amount;
	}

	[Fact]
	public void PlayedLevelMovesTheTasksAndFinishingCreditsTheRewardOnce()
	{
		Start(false);
		GameBoard board = TestGame.Board;
		GameDataDailyChallenge c = GameManager.Instance.Challenge;
		c.item1 = Task(Constants.DAILY_CHALLENGE_COLLECT_FISH_TYPE, board.GetMainTile(2, 3).Param, 3);
		c.item2 = Task(Constants.DAILY_CHALLENGE_USE_POWERUP, 0, 1);
		c.item3 = Task(Constants.DAILY_CHALLENGE_BEAT_LEVELS, 0, 1);

		// The level's scripted first chain, dragged by pointer, and a powerup used as the powerup
		// bar tells the board.
		TestGame.Drag(board, 2, 3, 3, 3, 4, 3);
		EventManager.Instance.TriggerEvent(new BoardEvent("PowerupUsed", Constants.POWERUP_BOMB, (free) => { }));

		// The first look starts the challenge's clock; unfinished, it has no reward to take.
		GameManager.Instance.LastLifeTime = Utils.GetUnixTimestamp();
		GameManager.Instance.Lives = 1;
		int held = Held(c.rewardType, c.rewardParam);
		EngineHost.Click("DailyQuestsBar/DailyChallenge");
		EngineHost.RunFrames(2);
		Assert.True(c.isRunning);
		Assert.InRange(c.validTo - Utils.GetUnixTimestamp(), Constants.DAILY_CHALLENGE_LENGTH - 5, Constants.DAILY_CHALLENGE_LENGTH);
		Assert.Equal("Use a Powerup", TestGame.Text("DailyChallengeWindow/Item2/titleText"));
		Assert.Equal(new[] { "Progress: 3 / 3", "Progress: 1 / 1", "Progress: 0 / 1" },
			new[] { "Item1", "Item2", "Item3" }.Select(i => TestGame.Text("DailyChallengeWindow/" + i + "/progressText")));
		EngineHost.Click("DailyChallengeWindow/GetReward");
		Assert.Equal(held, Held(c.rewardType, c.rewardParam));

		// The won level's result as the board hands it to its window finishes the last task.
		LevelDoneWindowScript.LevelDoneInfo won = new LevelDoneWindowScript.LevelDoneInfo { levelId = Constants.FIRST_LEVEL, score = 600, stars = 1 };
		EventManager.Instance.QueueEvent(new WindowEvent("LevelDone", "Show", true, Constants.FIRST_LEVEL, 0) { obj = won });
		EngineHost.RunFrames(2);
		Assert.Equal(1, c.item3.progress);
		EngineHost.Click("DailyQuestsBar/DailyChallenge");
		EngineHost.RunFrames(2);
		EngineHost.Click("DailyChallengeWindow/GetReward");
		EngineHost.RunFrames(2);
		EngineHost.Click("DailyChallengeWindow/GetReward");
		EngineHost.RunFrames(2);
		Assert.Equal(held + (c.rewardType == Constants.REWARD_POWERUPS ? 1 : c.rewardParam), Held(c.rewardType, c.rewardParam));
		Assert.Contains(events, e => e.name == "DailyChallengeWindow" && e.action == "Hide");
		// The server finishes it too, so the next sync keeps the reward.
		TestGame.RunUntil(() => server.PlayerData(MobilePrefs.Instance.UserId).Contains("\"isDone\":true"), 10);
	}

	[Fact]
	public void ChallengeRunningOutUnfinishedIsClosed()
	{
		Start(true);
		GameDataDailyChallenge c = GameManager.Instance.Challenge;
		c.isRunning = true;
		c.isDone = false;
		c.validTo = Utils.GetUnixTimestamp() + 100;
		c.item1 = Task(Constants.DAILY_CHALLENGE_BEAT_LEVELS, 0, 2);
		EventManager.Instance.QueueEvent(new ValueUpdateEvent(ValueUpdateEvent.CHALLENGE, true));
		EngineHost.RunFrames(2);
		Assert.Contains("sprite: daily_challenge_icon", EngineHost.Screen());
		Assert.Equal("00:01:40", TestGame.Text("DailyQuestsBar/DailyChallenge/timeLeftText"));

		c.validTo = Utils.GetUnixTimestamp();
		EngineHost.RunFrames(1);
		Assert.True(c.isDone);
		Assert.DoesNotContain("sprite: daily_challenge_icon", EngineHost.Screen());
		Assert.True(GameData.Deserialize(Json.Deserialize(MobilePrefs.Instance.GameDataString)).challenge.isDone);
	}

	[Fact]
	public void WheelSpinsAfterTheVideoCreditsTheServersRewardOnceAndCoolsDown()
	{
		Start(true);
		TestGame.RunUntil(GUIUtils.IsWheelEnabled, 10);
		GameManager.Instance.LastLifeTime = Utils.GetUnixTimestamp();
		GameManager.Instance.Lives = 1;
		GameDataWheel wheel = GameManager.Instance.Wheel;
		int credited = Held(wheel.rewardType, wheel.rewardParam) + (wheel.rewardType == Constants.REWARD_POWERUPS ? 1 : wheel.rewardParam);

		EngineHost.Click("DailyQuestsBar/Wheel/mainCont");
		EngineHost.RunFrames(2);
		EngineHost.Click("WheelWindow/Spin");
		EngineHost.RunFrames(9 * 60);
		Assert.Equal(credited, Held(wheel.rewardType, wheel.rewardParam));
		Assert.Matches("^1[45]:[0-5][0-9]$", TestGame.Text("WheelWindow/timeLeftText"));
		Assert.False(GUIUtils.IsWheelAvailable());

		// The spin button has gone; the refreshed wheel brings no second reward.
		EngineHost.Click("WheelWindow/Spin");
		EngineHost.RunFrames(12 * 60);
		Assert.NotSame(wheel, GameManager.Instance.Wheel);
		Assert.Equal(credited, Held(wheel.rewardType, wheel.rewardParam));
	}

	[Fact]
	public void OutOfMovesSpinHandsItsExtraMovesBack()
	{
		Start(true);
		TestGame.RunUntil(GUIUtils.IsWheelEnabled, 10);
		// What the out-of-moves window's wheel button sends.
		EventManager.Instance.QueueEvent(new WindowEvent("WheelWindow", "Show", 1) { category = "out_of_moves" });
		EngineHost.RunFrames(2);
		EngineHost.Click("WheelWindow/Spin");
		events.Clear();
		EngineHost.RunFrames(10 * 60);

		Assert.Contains(events, e => e.name == "WheelWindow" && e.action == "Hide");
		Assert.Contains(events, e => e.name == "OutOfTurns" && e.action == "AddWheelMoves");
	}
}
