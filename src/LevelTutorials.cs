using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The scripted level tutorials, keyed by level id (a tutorial's id is its level's id), built once.
/// Level 101 teaches matching on the chains fixed in its data, each in-level powerup is taught on its
/// tutorialId level, 201 and 202 start with effects on their fixed chains, 204 scripts its joker fish.
/// Board positions are hexes (x, y); creature and highlight positions are local, y downward.
/// </summary>
public class LevelTutorials {
	private static LevelTutorials instance;
	public static LevelTutorials Instance {
		get {
			if (instance == null) {
				instance = new LevelTutorials();
			}
			return instance;
		}
	}

	private Dictionary<int, LevelTutorialData> tutorials = new Dictionary<int, LevelTutorialData>();
	private TutorialCreatureData creature = new TutorialCreatureData("Matchable1", "Default", 1f, 1f, new Vector2(150, 1250));
	private TutorialCreatureData creatureButton = new TutorialCreatureData("Matchable1", "Default", 1f, 1f, new Vector2(150, 1250), true);
	private TutorialHighlightData goals = new TutorialHighlightData(TutorialHighlightData.Shape.Rectangle, new Vector2(480, 90), new Vector2(500, 180));
	private TutorialHighlightData powerupBar = new TutorialHighlightData(TutorialHighlightData.Shape.Rectangle, new Vector2(480, 1480), new Vector2(900, 180));

	public LevelTutorialData GetTutorial(int levelId) {
		LevelTutorialData tutorial;
		return tutorials.TryGetValue(levelId, out tutorial) ? tutorial : null;
	}

	private LevelTutorials() {
		add(Constants.FIRST_LEVEL, false, null,
			turn(T._("Drag across the three Starfish to match them!"), chain(3, 2.75f, 480), hexes(2, 3, 3, 3, 4, 3)),
			turn(T._("Great! Longer chains give more points. Now match the four Octopuses."), chain(2.5f, 4.75f, 620), hexes(1, 5, 2, 5, 3, 5, 4, 5)),
			new LevelTutorialData.Turn(creatureButton, T._("Collect 10 Starfish before you run out of moves!"), goals, hexes()));
		// Powerup id, then the hex the selection starts on and the hex it must be aimed at.
		int[] powerups = {
			Constants.POWERUP_TRIDENT, 3, 3, 3, 5,
			Constants.POWERUP_BOMB, 3, 3, 1, 3,
			Constants.POWERUP_CROSS, 3, 3, 3, 5,
			Constants.POWERUP_TRIPLE_ROCKET, 3, 3, 3, 4,
			Constants.POWERUP_FISHHOOKS, 3, 3, 3, 4 };
		for (int i = 0; i < powerups.Length; i += 5) {
			addPowerup(powerups[i], powerups[i + 1], powerups[i + 2], powerups[i + 3], powerups[i + 4]);
		}
		add(201, true, new TutorialScriptEffectOne(),
			turn(T._("A Cross Rocket fish! Match it to fire rockets along its lines."), chain(3, 3.75f, 480), hexes(2, 4, 3, 4, 4, 4)));
		add(202, true, new TutorialScriptEffects(),
			turn(T._("Rocket fish fire across the board when you match them. Match two at once!"), chain(3, 1.75f, 480), hexes(2, 2, 3, 2, 4, 2)));
		// effectHexes[1] is the joker fish of the level data, the hexes after it its first moves.
		add(204, true, new TutorialJokerfishMove(),
			new LevelTutorialData.Turn(creatureButton, T._("The Joker Fish matches with any fish, but it swims away after every move. Catch it in a chain!"),
				circle(2, 3), hexes(), new List<Point2> { new Point2(2, 3), new Point2(2, 3), new Point2(2, 4), new Point2(2, 5) }));
	}

	/// <summary>
	/// turns[0] waits for the powerup (matching disabled) and names the hexes; customTurns are shown
	/// by TutorialScriptPowerup once it is selected, aimed at the hex, and used.
	/// </summary>
	private void addPowerup(int powerupId, int startX, int startY, int x, int y) {
		Constants.PowerupItem p = GameUtils.GetPowerup(powerupId);
		if (p == null) {
			return;
		}
		string text = Sprintf.s(T._("%s Tap the %s below to try it for free!"), GameUtils.GetPowerupDetails(powerupId), GameUtils.GetPowerupName(powerupId));
		LevelTutorialData tutorial = add(p.tutorialId, true, new TutorialScriptPowerup(powerupId),
			new LevelTutorialData.Turn(creature, text, powerupBar, hexes(), new List<Point2> { new Point2(startX, startY), new Point2(x, y) }, MainObject.ObjectEffect.None, true));
		if (tutorial != null) {
			tutorial.customTurns = new List<LevelTutorialData.Turn> {
				new LevelTutorialData.Turn(creature, T._("Move it onto the marked fish."), circle(x, y), hexes(), null, MainObject.ObjectEffect.None, true),
				new LevelTutorialData.Turn(creature, T._("Now let go to use it!"), circle(x, y), hexes()),
				new LevelTutorialData.Turn(creatureButton, T._("Well done! Powerups help whenever you are stuck."), powerupBar, hexes()) };
		}
	}

	/// <summary>
	/// Only levels of the data file get a tutorial.
	/// </summary>
	private LevelTutorialData add(int levelId, bool addBonuses, LevelTutorialBase script, params LevelTutorialData.Turn[] turns) {
		if (!Constants.getLEVELS().ContainsKey(levelId)) {
			return null;
		}
		return tutorials[levelId] = new LevelTutorialData(0, true, addBonuses, true, script, new List<LevelTutorialData.Turn>(turns));
	}

	private LevelTutorialData.Turn turn(string text, TutorialHighlightData highlight, List<Point> matchHexes) {
		return new LevelTutorialData.Turn(creature, text, highlight, matchHexes);
	}

	private TutorialHighlightData chain(float x, float y, float width) {
		return new TutorialHighlightData(TutorialHighlightData.Shape.Rectangle, x, y, new Vector2(width, 260));
	}

	private TutorialHighlightData circle(int x, int y) {
		return new TutorialHighlightData(TutorialHighlightData.Shape.Circle, x, y, new Vector2(1.2f, 1.2f));
	}

	private List<Point> hexes(params int[] xy) {
		List<Point> result = new List<Point>();
		for (int i = 0; i + 1 < xy.Length; i += 2) {
			result.Add(new Point(xy[i], xy[i + 1]));
		}
		return result;
	}
}
