/*
 * Declares the board's nested data types and the powerup flow of the partial GameBoard class. A
 * powerup comes in one of two ways. addPowerup queues its id and calls checkPowerups.
 * addSelectPowerup picks a target hex and starts hex selection. When a powerup has finished,
 * onPowerupDone applies it at powerContTarget: turn powerups add turns, board effects go through
 * addPowerupEffectAndShuffle and initShuffleSimple, and placed effects are set on a tile directly.
 * Each handled branch leads back to checkPowerups, either after a one-second ThreadsafeTimer delay
 * or through the shuffle callback.
 */
using UnityEngine;

public partial class GameBoard : GameBoardBase, IEventListener  {
/// <summary>
/// Board phases. initShuffleSimple sets Animate with ShuffleSimple queued in nextState.
/// addSelectPowerup and addPowerup act only in Play or SelectPowerup.
/// </summary>
protected enum GameState : int
{
	SelectPowerup,
	Init,
	Play,
	Animate,
	Manual,
	Shuffle,
	ShuffleSimple,
	MobShuffle,
	Done,
	PostShuffle,
	Callback
}
private class TileRemoveStruct
{
	public MainTile tile;
	public int score;
	public bool shouldAddLightningEffect;
	public MatchInfo matchInfo;
};
private class TriggerEffectStruct
{
	public UnityEngine.Vector3 fromPos;
	public UnityEngine.Vector3 toPos;
	public float time;
};
private class FinalSplashTriggerStruct
{
	public UnityEngine.Vector3 origin;
	public UnityEngine.Vector3 target;
	public float time;
	public UnityEngine.Color color;
};
protected class TileRemoveInfo
{
	public HexTile pos;
	public int param;
	public int lightningParam = 0;
	public int score = 0;
	public MainObject.ObjectEffect parentEffect = MainObject.ObjectEffect.None;
	public System.Collections.Generic.List<MainObject.ObjectEffect> effects;
	public TileRemoveInfo parent;
	public int hitParam;
	public int addBonus;
	public int effectHit = 0;
	public bool selectedTile = false;
	/// <summary>
	/// Resets every field, so no value from an earlier Init survives. hitParam starts equal to
	/// param. lightningParam, score, addBonus and effectHit go back to 0, and effects and parent go
	/// back to null.
	/// </summary>
	public void Init(HexTile pos, int param)
	{
		this.pos = pos;
		this.param = param;
		lightningParam = 0;
		hitParam = param;
		score = 0;
		addBonus = 0;
		parentEffect = MainObject.ObjectEffect.None;
		effects = null;
		parent = null;
		effectHit = 0;
		selectedTile = false;
	}
};
protected class TileShuffleInfo
{
	public HexTile pos;
	public bool isWaiting;
	public void Init(HexTile pos)
	{
		this.pos = pos;
		isWaiting = false;
	}
};
public class EffectQueue
{
	public MainObject.ObjectEffect effect;
	public EffectTriggerScript triggerObject;
	public EffectQueue(MainObject.ObjectEffect effect, EffectTriggerScript triggerObject)
	{
		this.effect = effect;
		this.triggerObject = triggerObject;
	}
};
public class AddEffectInfo
{
	public int id;
	public System.Collections.Generic.List<MainObject.ObjectEffect> effects;
	public int fromLength;
	public UnityEngine.Color color;
	/// <summary>
	/// Wraps the single effect in a new one-element list, so effects is never null after this
	/// constructor.
	/// </summary>
	public AddEffectInfo(int id, int fromLength, UnityEngine.Color color, MainObject.ObjectEffect effect)
	{
		this.id = id;
		this.effects = new System.Collections.Generic.List<MainObject.ObjectEffect>{effect};
		this.fromLength = fromLength;
		this.color = color;
	}
	/// <summary>
	/// Stores the caller's list itself, not a copy, so later changes to that list show through
	/// effects, and a null argument leaves effects null.
	/// </summary>
	public AddEffectInfo(int id, int fromLength, UnityEngine.Color color,  System.Collections.Generic.List<MainObject.ObjectEffect> effects)
	{
		this.id = id;
		this.effects = effects;
		this.fromLength = fromLength;
		this.color = color;
	}
};
public class GameObjectParams
{
	public UnityEngine.GameObject boardCont, boardInitCont, shakeCont, bgCont, bgTileCont, mainTileCont, fgTileCont, selectCont,
			effectHighlightCont, effectTriggerCont, effectsCont, cloudCont, tutorialHighlightCont;
	public tk2dStaticSpriteBatcher bgBatcher, bgBatcherBg;
	public UnityEngine.Camera cam;
};
public class BoardParams
{
	public HexTile.Gravity gravity;
	public float acceleration;
	public float maxSpeed;
	public int hexXOffset,hexXDiff,hexYDiff;
	public bool matchedEffectsTriggerInPlace, addedEffectsCanBeActivatedImmediately;
	public bool addPlusBonuses;
	public System.Collections.Generic.List<AddEffectInfo> addEffectsList;
};
public class MatchInfo
{
	public int type;
	public int score;
	public bool isSelected;
	public bool isRemoved;
	public int bonusPlus;
	public bool isOil = false;

	public MatchInfo(int type, int score, bool isSelected, bool isRemoved, int bonusPlus, bool isInk)
	{
		this.type = type;
		this.score = score;
		this.isSelected = isSelected;
		this.isRemoved = isRemoved;
		this.bonusPlus = bonusPlus;
		this.isOil = isInk;
	}
};
public class VictoryConditions
{
	public int progressCurrent,progressMax;
	/// <summary>
	/// Starts as an empty list, so collect is never null on a fresh instance.
	/// </summary>
	public System.Collections.Generic.List<VictoryConditionCollectParam> collect = new System.Collections.Generic.List<VictoryConditionCollectParam>();
	public Constants.Level level;
};
public class VictoryConditionCollectParam
{
	public int id,type,current,currentFuture,max;
	public bool updateMax;
	/// <summary>
	/// current and currentFuture both start at the given current value.
	/// </summary>
	public VictoryConditionCollectParam(int id, int type, int current, int max, bool updateMax)
	{
		this.id=id;
		this.type=type;
		this.currentFuture=this.current=current;
		this.max=max;
		this.updateMax=updateMax;
	}
};

/// <summary>
/// An effect type at a board cell (x, y). addPowerupEffectAndShuffle builds one from
/// powerContTarget and passes it through initShuffleSimple to getSortedRemovedTiles.
/// </summary>
public class CustomEffect
{
	public MainObject.ObjectEffect effectType;
	public int x;
	public int y;
	public CustomEffect(MainObject.ObjectEffect effectType, int x, int y)
	{
		this.effectType = effectType;
		this.x = x;
		this.y = y;
	}
};
public class TriggerEffect
{
	public System.Collections.Generic.List<MainObject.ObjectEffect> effects;
	public int x;
	public int y;
	public TriggerEffect(System.Collections.Generic.List<MainObject.ObjectEffect> effects, int x, int y)
	{
		this.effects = effects;
		this.x = x;
		this.y = y;
	}
};
public class SideMoveInfo
{
	public MainTile topTile;
	public HexTile targetHex;
	public bool nonMatchable;
	public SideMoveInfo(MainTile topTile, HexTile targetHex, bool nonMatchable)
	{
		this.topTile = topTile;
		this.targetHex = targetHex;
		this.nonMatchable = nonMatchable;
	}
};
public class DynamicDifficultyInfo
{
	public float progressDone;
	public System.Collections.Generic.List<int> progressGenerate = new System.Collections.Generic.List<int>();
	public System.Collections.Generic.Dictionary<int, int> matchablesOnBoard = new System.Collections.Generic.Dictionary<int, int>();
	public System.Collections.Generic.Dictionary<int, int> matchablesOnBoardConnectable = new System.Collections.Generic.Dictionary<int, int>();
	public System.Collections.Generic.Dictionary<int, int> matchablesOnBoardGenerated = new System.Collections.Generic.Dictionary<int, int>();
	public System.Collections.Generic.Dictionary<int, int> matchablesOnBoardGeneratedConnectable = new System.Collections.Generic.Dictionary<int, int>();
	public System.Collections.Generic.Dictionary<int, int> matchablesLeftToCollect = new System.Collections.Generic.Dictionary<int, int>();
	public System.Collections.Generic.Dictionary<int, int> matchablesLeftToCollectMinusOnBoardCollectable = new System.Collections.Generic.Dictionary<int, int>();
	public System.Collections.Generic.List<int> capturedMatchableTypes = new System.Collections.Generic.List<int>();
	public System.Collections.Generic.List<int> fishbowlGeneratedTypes = new System.Collections.Generic.List<int>();
	public bool hasGeneratedMatchablesGoal = false;
	public bool hasMatchables = false;
	public bool hasCorals = false;
	public bool hasTurtles = false;
	public bool hasJoker = false;
	public bool hasCapturedStatic = false;
	public float rateBoardMatchables;
	public System.Collections.Generic.Dictionary<int, int> maxCapturedMatchableValues = new System.Collections.Generic.Dictionary<int, int>();
	public System.Collections.Generic.Dictionary<int, int> maxCapturedMatchableValuesMinusOnBoard = new System.Collections.Generic.Dictionary<int, int>();
	public int numGeneratedHelpWin = 0;
	public bool hasBubble = false;
	public bool hasSheep = false;
	public bool hasAnemones = false;
	public int difficulty = Constants.DYNAMIC_DIFFICULTY_NOP;
	public float difficultyRate;
	/// <summary>
	/// Gives every per-board count a fresh dictionary or list, and sets rateBoardMatchables to 0
	/// and difficulty back to DYNAMIC_DIFFICULTY_NOP. progressDone, progressGenerate, the has
	/// flags, numGeneratedHelpWin and difficultyRate keep their values.
	/// </summary>
	public void Reset()
	{
		matchablesOnBoard = new System.Collections.Generic.Dictionary<int, int>();
		matchablesOnBoardConnectable = new System.Collections.Generic.Dictionary<int, int>();
		matchablesOnBoardGenerated = new System.Collections.Generic.Dictionary<int, int>();
		matchablesOnBoardGeneratedConnectable = new System.Collections.Generic.Dictionary<int, int>();
		matchablesLeftToCollect = new System.Collections.Generic.Dictionary<int, int>();
		matchablesLeftToCollectMinusOnBoardCollectable = new System.Collections.Generic.Dictionary<int, int>();
		capturedMatchableTypes = new System.Collections.Generic.List<int>();
		fishbowlGeneratedTypes = new System.Collections.Generic.List<int>();
		rateBoardMatchables = 0;
		maxCapturedMatchableValues = new System.Collections.Generic.Dictionary<int, int>();
		maxCapturedMatchableValuesMinusOnBoard = new System.Collections.Generic.Dictionary<int, int>();
		difficulty = Constants.DYNAMIC_DIFFICULTY_NOP;
	}
}

/// <summary>
/// Applies a powerup whose selection has finished. param comes from the powerup table entry for the
/// id and stays 0 when the table has none; only the turn powerups use it.
/// </summary>
protected void onPowerupDone(int powerupId) {
	int param = 0;
	if (Constants.getPOWERUPS().ContainsKey(powerupId)) {
		param = Constants.getPOWERUPS()[powerupId].param;
	}
	// Bookkeeping comes first. The five board-effect powerups are appended to powerupsAdded, and a
	// repeated id is appended again. Each POWERUP_TURNS5 increments turn5PowerupsAdded. Potion,
	// turn booster, wheel and the two place powerups are not recorded here.
	if(powerupId == Constants.POWERUP_TRIDENT || powerupId == Constants.POWERUP_BOMB || powerupId == Constants.POWERUP_CROSS
		|| powerupId == Constants.POWERUP_FISHHOOKS || powerupId == Constants.POWERUP_TRIPLE_ROCKET)
	{
		powerupsAdded.Add(powerupId);
	}
	else if(powerupId == Constants.POWERUP_TURNS5)
	{
		turn5PowerupsAdded++;
	}
	
	// Turn powerups add turns, and the wheel ignores the table param and adds
	// TURNS_WHEEL_POWERUP_AMOUNT. checkPowerups is then deferred by one second through a
	// ThreadsafeTimer on boardCont rather than called at once.
	if(powerupId == Constants.POWERUP_TURNS3_BOOSTER || powerupId == Constants.POWERUP_TURNS5 || powerupId == Constants.POWERUP_TURNS_WHEEL) {
		AudioMgr.Instance.PlaySound("line_effect");
		if(powerupId == Constants.POWERUP_TURNS_WHEEL) {
			param = Constants.TURNS_WHEEL_POWERUP_AMOUNT;
		}
		addTurns(param);
		ThreadsafeTimer.Add(boardCont).Later(1f, (object obj) => { checkPowerups(); });
	}
	else if(powerupId == Constants.POWERUP_BOMB) {
		addPowerupEffectAndShuffle(powerContTarget.x, powerContTarget.y, MainObject.ObjectEffect.Bomb);
		AudioMgr.Instance.PlaySound("line_effect");
	}
	else if(powerupId == Constants.POWERUP_CROSS) {
		addPowerupEffectAndShuffle(powerContTarget.x, powerContTarget.y, MainObject.ObjectEffect.Cross);
		AudioMgr.Instance.PlaySound("line_effect");
	}
	else if(powerupId == Constants.POWERUP_POTION_BOOSTER) {
		addPowerupEffectAndShuffle(powerContTarget.x, powerContTarget.y, MainObject.ObjectEffect.Clone);
		AudioMgr.Instance.PlaySound("powerup_potion");
	}
	
	else if(powerupId == Constants.POWERUP_FISHHOOKS) {
		AudioMgr.Instance.PlaySound("line_effect");
		addPowerupEffectAndShuffle(powerContTarget.x, powerContTarget.y, MainObject.ObjectEffect.Lightning);
	}
	else if(powerupId == Constants.POWERUP_TRIDENT) {
		AudioMgr.Instance.PlaySound("line_effect");
		addPowerupEffectAndShuffle(powerContTarget.x, powerContTarget.y, MainObject.ObjectEffect.Trident);
	}
	else if(powerupId == Constants.POWERUP_TRIPLE_ROCKET) {
		AudioMgr.Instance.PlaySound("line_effect");
		addPowerupEffectAndShuffle(powerContTarget.x, powerContTarget.y, MainObject.ObjectEffect.TripleLineTop);
	}
	else if (powerupId == Constants.POWERUP_CROSS_PLACE) {
		MainTile tile = GetMainTile(powerContTarget.x, powerContTarget.y);
		initEffectDo(tile, MainObject.ObjectEffect.Cross);
		AudioMgr.Instance.PlaySound("flashy_drop");
		ThreadsafeTimer.Add(boardCont).Later(1f, (object obj) => { checkPowerups();});
	}
	else if (powerupId == Constants.POWERUP_TRIPLE_ROCKET_PLACE) {
		MainTile tile = GetMainTile(powerContTarget.x, powerContTarget.y);
		initEffectDo(tile, MainObject.ObjectEffect.TripleLineTop);
		AudioMgr.Instance.PlaySound("flashy_drop");
		ThreadsafeTimer.Add(boardCont).Later(1f, (object obj) => { checkPowerups();});
	}
}
/// <summary>
/// Clone is applied in place with initCloneEffect, followed by a one-second delayed checkPowerups.
/// Every other effect starts a simple shuffle with no selected tiles, carries the effect and its
/// cell as a CustomEffect, and uses onPowerupShuffleDone as the callback.
/// </summary>
protected void addPowerupEffectAndShuffle(int x, int y, MainObject.ObjectEffect effectType) {
	if (effectType == MainObject.ObjectEffect.Clone) {
		MainTile tile = GetMainTile(x, y);
		initCloneEffect(tile);
		ThreadsafeTimer.Add(boardCont).Later(1f, (object obj) => { checkPowerups();});
	}
	else {
		initShuffleSimple(new System.Collections.Generic.List<MainTile>(), false, onPowerupShuffleDone, new CustomEffect(effectType, x, y));
	}	
}
/// <summary>
/// Shuffle callback for powerup effects: it hands checkPowerups to checkGameEnd instead of calling
/// it directly.
/// </summary>
private void onPowerupShuffleDone() {
	checkGameEnd(checkPowerups);
}
/// <summary>
/// Sets up a removal pass from the given selection and optional CustomEffect. It then leaves the
/// board in Animate with ShuffleSimple as the next state, and stores callback in shuffleCallback.
/// </summary>
private void initShuffleSimple(System.Collections.Generic.List<MainTile> selected, bool updateNumbers, System.Action callback, CustomEffect customEffect = null) {
	waitingAnimations = 0;
	selectedTilesList = selected;
	// removedTilesListBase is the same list object as selectedTilesList, so additions to one show
	// in the other.
	removedTilesListBase = selectedTilesList;
	oncePerTurnClear(updateNumbers);
	mobsUpdateText(updateNumbers);
	// The sorted removal list is built with the custom effect before removeTiles runs, and the
	// return value of removeTiles becomes timeLeft.
	getSortedRemovedTiles(true, customEffect);
	timeLeft = removeTiles();
	forAllMobs((MainObject obj) => { obj.Mob.MatchStarted(); });
	// The state changes only after removal has started: Animate comes first, and ShuffleSimple
	// waits in nextState.
	currentState = GameState.Animate;
	nextState = GameState.ShuffleSimple;
	shuffleCallback = callback;
	clearEffectHighlights(false);
	clearSelectedTiles();
	initShuffle(true);
}
/// <summary>
/// Places the hex selection on a starting tile for a powerup that needs a target. The start is the
/// nearest eligible tile to the center. If the current tutorial turn lists effect hexes, its first
/// one is used instead, even when no eligible tile was found.
/// </summary>
protected void addSelectPowerup(int powerupId) {
	Point midPowerupTile = getMidAvailablePowerupTile();
	if (tutorial != null) {
		// turnIndex is bounds-checked, so turns past the tutorial's list keep the computed tile.
		// effectHexes is never null because Turn replaces null with an empty list.
		if (turnIndex < tutorial.turns.Count && tutorial.turns[turnIndex].effectHexes.Count > 0) {
			midPowerupTile = Point.From2(tutorial.turns[turnIndex].effectHexes[0]);
		}
	}
	// Nothing happens outside Play or when no tile was found, and powerupId is stored only when a
	// selection actually starts.
	if (currentState == GameState.Play) {
		if (midPowerupTile != null) {
			this.powerupId = powerupId;
			clearSelectedTiles();
			clearEffectHighlights(false);
			initHexSelection(midPowerupTile.x, midPowerupTile.y);
		}
	}
}
/// <summary>
/// Tries the center hex first, then the rings at distance 1, 2 and so on. It returns the first tile
/// that initPowerupTileEligible accepts, in GetNeighbors order within a ring, or null if none
/// qualifies.
/// </summary>
protected Point getMidAvailablePowerupTile() {
	HexTile centerHex = hexBoard.GetCenterTile();
	if (initPowerupTileEligible(GetMainTile(centerHex.X, centerHex.Y))) {
		return new Point(centerHex.X, centerHex.Y);
	}
	// For width 8 and height 9, maxRadius is 18, so rings 1 to 17 are tried.
	int maxRadius = Mathf.Max(width, height) * 2;
	for (int i = 1; i < maxRadius; i++) {
		foreach (HexTile hex in centerHex.GetNeighbors(i, null)) {
			if (initPowerupTileEligible(GetMainTile(hex.X, hex.Y))) {
				return new Point(hex.X, hex.Y);
			}
		}
	}
	return null;
}
/// <summary>
/// Queues the id and calls checkPowerups only in Play or SelectPowerup, unless force is set. In any
/// other state the id is dropped, not queued.
/// </summary>
protected void addPowerup(int powerupId, bool force = false) {
	if (currentState == GameState.Play || currentState == GameState.SelectPowerup || force) {
		clearSelectedTiles();
		clearEffectHighlights(false);
		// An existing hex selection has its sprite shrunk with an animation, but the selection
		// object itself is kept.
		if (hexSelection != null) {
			hexSelection.HideSprite(true);
			clearEffectHighlights(false);
		}
		powerupsQueue.Add(powerupId);
		checkPowerups();
	}
}
}
