/*
 * Holds tutorial content. Each Turn bundles a creature, text, a highlight, the hexes to match and
 * the hexes for effects. LevelTutorialData collects the turns with level-wide flags and an
 * optional LevelTutorialBase script. GameBoard.addSelectPowerup reads the current turn's first
 * effect hex to place a powerup selection.
 */
using UnityEngine;

public class TutorialCreatureData
{
	public string name;
	public string anim;
	public float scale;
	public float highlightScale;
	public Vector2 position;
	public bool continueButton;
	public TutorialCreatureData(string name, string anim, float scale, float highlightScale, Vector2 position, bool continueButton = false)
	{
		this.name = name;
		this.anim = anim;
		this.scale = scale;
		this.highlightScale = highlightScale;
		this.position = position;
		this.continueButton = continueButton;
	}
};
public class TutorialHighlightData
{
	public enum Shape
	{
		Circle,
		Rectangle
	}
	public Shape shape;
	/// <summary>
	/// hex defaults to (-1, -1) and position to zero, so a position-based highlight keeps hex at
	/// (-1, -1), and a hex-based one keeps position at zero.
	/// </summary>
	public Vector2 hex = new Vector2(-1, -1),
				   scale,
				   position = Vector2.zero;
	public TutorialHighlightData(Shape shape, float hexX, float hexY, Vector2 scale)
	{
		this.shape = shape;
		this.hex = new Vector2(hexX, hexY);
		this.scale = scale;
	}
	public TutorialHighlightData(Shape shape, Vector2 position, Vector2 scale)
	{
		this.shape = shape;
		this.position = position;
		this.scale = scale;
	}
}
public class LevelTutorialData
{
	public class Turn
	{
		public TutorialCreatureData creature;
		public string text;
		public TutorialHighlightData highlight;
		public System.Collections.Generic.List<Point> matchHexes;
		public System.Collections.Generic.List<Point2> effectHexes;
		public MainObject.ObjectEffect effectType;
		public bool disableMatching;
		public Turn(TutorialCreatureData creature, string text, TutorialHighlightData highlight, System.Collections.Generic.List<Point> matchHexes,
			System.Collections.Generic.List<Point2> effectHexes = null, MainObject.ObjectEffect effectType = MainObject.ObjectEffect.None, bool disableMatching = false)
		{
			this.creature = creature;
			this.text = text;
			this.highlight = highlight;
			this.matchHexes = matchHexes;
			// A null effectHexes becomes an empty list, so callers can read Count without a null
			// check.
			this.effectHexes = effectHexes == null ? new System.Collections.Generic.List<Point2>() : effectHexes;
			this.effectType = effectType;
			this.disableMatching = disableMatching;
		}
	};
	public int effectsDisabled;
	public bool finalSplash;
	public bool addBonuses;
	public bool showHands;
	public LevelTutorialBase script;
	public System.Collections.Generic.List<Turn> turns, customTurns;
	public LevelTutorialData(int effectsDisabled, bool finalSplash, bool addBonuses, bool showHands, LevelTutorialBase script, System.Collections.Generic.List<Turn> turns)
	{
		this.effectsDisabled = effectsDisabled;
		this.finalSplash = finalSplash;
		this.addBonuses = addBonuses;
		this.showHands = showHands;
		this.script = script;
		this.turns = turns;
		this.customTurns = customTurns == null ? new System.Collections.Generic.List<Turn>() : customTurns;
	}
}
