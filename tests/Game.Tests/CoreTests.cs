/*
 * Records make a Json round trip unchanged, server answers parse into SyncResult and
 * RefreshMessagesResult even with numbers sent as strings, malformed answers fall back to
 * defaults, and the event bus delivers queued events a frame later, triggered events at once, and
 * nothing to destroyed listeners. The milestone test reads the game service's achievement reports
 * from the console.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Json with the records that use it, and the event bus with a panel listening to it.
[Collection("Player state")]
public class CoreTests
{
	public CoreTests()
	{
		// xUnit builds a new instance for every test, so the engine is reset before each one.
		EngineHost.Reset();
	}

	[Fact]
	public void RecordsRoundTripThroughJson()
	{
		ActionData action = new ActionData();
		// This id is beyond the int range, so it only survives if it is kept as a long.
		action.id = 12345678901L;
		action.action = 7;
		action.intParam1 = -3;
		// Escaped quotes and a non-ASCII letter exercise string escaping in both directions.
		action.stringParam1 = "say \"hi\" to Zoë";
		action.longParam1 = 42;
		action.intList = new List<int> { 1, 2, 3 };
		action.strList = new List<string> { "a", "b" };
		GameDataStats stats = new GameDataStats();
		stats.sessions = 5;
		stats.coinsBought = 300;
		stats.cFishbowls = 2;

		ActionData a = ActionData.Deserialize(Json.Deserialize(Json.Serialize(action)));
		GameDataStats s = GameDataStats.Deserialize(Json.Deserialize(Json.Serialize(stats)));

		// Comparing the re-serialized text checks every field of the record at once.
		Assert.Equal(Json.Serialize(action), Json.Serialize(a));
		Assert.Equal(new List<int> { 1, 2, 3 }, a.intList);
		Assert.Equal(action.stringParam1, a.stringParam1);
		Assert.Equal(Json.Serialize(stats), Json.Serialize(s));
	}

	[Fact]
	public void SyncResultReadsServerAnswer()
	{
		// gameSessionId arrives as the string "9" and wheelDelayTime mixes 600 with "1200"; the
		// asserts below show both are read as ints.
		string answer = "{\"result\":1,\"sessionId\":\"s1\",\"gameSessionId\":\"9\",\"highestLevelId\":130,"
			+ "\"data\":{\"userId\":12345678901,\"coins\":250,\"lives\":4,\"stats\":{\"sessions\":3}},"
			+ "\"serverParams\":{\"wheelDelayTime\":[600,\"1200\"]},\"localHistory\":[5,6],"
			+ "\"messages\":[{\"messageId\":3,\"senderId\":98765432100,\"senderName\":\"Ann\",\"type\":1}]}";

		SyncResult r = SyncResult.Deserialize(Json.Deserialize(answer));

		Assert.Equal(1, r.result);
		Assert.Equal("s1", r.sessionId);
		Assert.Equal(9, r.gameSessionId);
		Assert.Equal(12345678901L, r.data.userId);
		Assert.Equal(250, r.data.coins);
		Assert.Equal(3, r.data.stats.sessions);
		Assert.Equal(new List<int> { 600, 1200 }, r.serverParams.wheelDelayTime);
		Assert.Equal(new List<long> { 5, 6 }, r.localHistory);
		Assert.Equal(98765432100L, r.messages[0].senderId);
		Assert.Equal("Ann", r.messages[0].senderName);

		RefreshMessagesResult m = RefreshMessagesResult.Deserialize(Json.Deserialize(
			"{\"messages\":[],\"friends\":[],\"sectionUnlockFriends\":[100000000001,7],\"unlockedSections\":[2]}"));
		Assert.Equal(new List<long> { 100000000001L, 7 }, m.sectionUnlockFriends);
		Assert.Equal(new List<int> { 2 }, m.unlockedSections);
	}

	[Fact]
	public void MalformedAnswerLeavesDefaults()
	{
		// The answer breaks off mid-object, so result stays -1, sessionId stays null and
		// wheelDelayTime keeps its default list of one 900.
		SyncResult r = SyncResult.Deserialize(Json.Deserialize("{\"result\":1,\"sessionId\":"));
		// The id "x1" is not a number and reads as 0; the boolean true for intParam1 reads as 1.
		ActionResponse a = ActionResponse.Deserialize(Json.Deserialize("{\"id\":\"x1\",\"intParam1\":true}"));

		Assert.Equal(-1, r.result);
		Assert.Null(r.sessionId);
		Assert.Equal(new List<int> { 900 }, r.serverParams.wheelDelayTime);
		Assert.Equal(0, a.id);
		Assert.Equal(1, a.intParam1);
	}

	[Fact]
	public void QueuedWindowEventArrivesNextFrameTriggeredAtOnce()
	{
		new GameObject("LivesCoinsBar").AddComponent<SidePanelCustomScript>();

		EventManager.Instance.QueueEvent(new WindowEvent("LivesCoinsBar", "Show", 0, 0, 0, 0));
		// A queued event waits for the next frame, so the panel is still hidden here.
		Assert.False(isShown("LivesCoinsBar"));
		EngineHost.RunFrames(1);
		Assert.True(isShown("LivesCoinsBar"));
	}

	[Fact]
	public void DestroyedListenerGetsNoEvents()
	{
		GameObject go = new GameObject("LivesCoinsBar");
		go.AddComponent<SidePanelCustomScript>();
		// NotNull only shows that the panel answered; a hidden panel answers false.
		Assert.NotNull(isShown("LivesCoinsBar"));

		// Object.Destroy takes effect at the end of the frame, so one frame runs before asking
		// again.
		Object.Destroy(go);
		EngineHost.RunFrames(1);

		Assert.Null(isShown("LivesCoinsBar"));
	}

	// Each of the flashy milestones, 10, 100 and 1000, is reported once to the signed-in game service.
	[Fact]
	public void FlashyMilestonesAreEachReportedOnce()
	{
		// Console output is captured for the reports, and the finally block restores it and signs
		// out even if the setter throws.
		System.IO.TextWriter console = System.Console.Out;
		System.IO.StringWriter log = new System.IO.StringWriter();
		GPSMgr.Instance.LogIn();
		try {
			System.Console.SetOut(log);
			// Jumping straight to 1000 passes all three milestones in one step.
			new GameDataStats().FlashyUsed = 1000;
		}
		finally {
			System.Console.SetOut(console);
			GPSMgr.Instance.LogOut();
		}
		string[] lines = log.ToString().Split('\n');
		// Assert.Single fails both on a missing report and on a repeated one.
		Assert.All(new[] { "flash_10", "flash_100", "flash_1000" }, id => Assert.Single(lines, l => l.TrimEnd().EndsWith("achievement " + id)));
	}

	// The panel's answer to a triggered IsShown, which arrives before TriggerEvent returns; null if none.
	static bool? isShown(string name)
	{
		// shown stays null when no listener answers, which is how the destroyed panel is detected.
		bool? shown = null;
		EventManager.Instance.TriggerEvent(new WindowEvent(name, "IsShown", delegate(object obj) { shown = (bool) obj; }));
		return shown;
	}
}
