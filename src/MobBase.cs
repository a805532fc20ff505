using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Behaviour of a board object that does more than fall and match (GameBoard.initMob creates one per
/// such object and keeps it in MainObject.Mob). Every board hook has a do-nothing default here; each
/// mob overrides only what it reacts to.
/// </summary>
public class MobBase
{
	protected GameBoard board;
	protected MainObject obj;
	protected Constants.TileObject tileInfo;
	protected List<Constants.MainTileObjectTile> otherTiles;
	protected MobBase parent;
	protected bool updateText = true;
	/// <summary>
	/// Hits left, for a mob that opts in by setting it: a match next to the mob or a power-up on one
	/// of its cells is one hit, at most one a turn, and the last one calls onLastHit.
	/// </summary>
	protected int hits = 0;
	protected bool hitThisTurn = false;

	public MobBase Parent {
		get { return parent; }
	}

	/// <summary>
	/// False while the board resolves a real match, the board's flag while it shuffles for a power-up:
	/// whether the mob's counter text follows its value.
	/// </summary>
	public bool UpdateText {
		set { updateText = value; }
	}

	/// <summary>
	/// Called right after the object's tiles are stored on the board.
	/// </summary>
	public virtual void Init(GameBoard board, MainObject obj, Constants.TileObject tileInfo, List<Constants.MainTileObjectTile> otherTiles, MobBase parent)
	{
		this.board = board;
		this.obj = obj;
		this.tileInfo = tileInfo;
		this.otherTiles = otherTiles;
		this.parent = parent;
	}

	/// <summary>
	/// Second phase, once every layer of every tile exists.
	/// </summary>
	public virtual void SetUp() {}

	public virtual void ParentCallback(UnityEngine.Object param) {}

	public virtual MainObject GetMatchableObject(MainTile tile)
	{
		return null;
	}

	public virtual void TileInsideMatched(MainTile tile, List<MainTile> selected, List<MainTile> removed, bool preview) {}

	public virtual void NeighborMatched(MainTile tile, List<MainTile> selected, List<MainTile> removed, bool preview)
	{
		onHit(preview);
	}

	public virtual void TileInsideHit(HexTile hex, List<MainTile> selected, List<MainTile> removed, List<MainTile> hit, bool preview)
	{
		onHit(preview);
	}

	/// <summary>
	/// A neighbouring match or a hit on one of the mob's cells, nothing while the board previews. A
	/// mob that counts its hits its own way overrides it.
	/// </summary>
	protected virtual void onHit(bool preview)
	{
		if(preview || hitThisTurn || hits <= 0) {
			return;
		}
		hitThisTurn = true;
		hits--;
		if(hits > 0) {
			obj.Hit();
		}
		else {
			onLastHit();
		}
	}

	/// <summary>
	/// The last hit takes the mob off the board with its score.
	/// </summary>
	protected virtual void onLastHit()
	{
		board.RemoveMobMain(obj);
	}

	public virtual void TileInsideHitEffect(HexTile hex, List<MainTile> selected, List<MainTile> removed, List<MainTile> effectTiles, bool preview) {}

	public virtual void OncePerTurnClear()
	{
		hitThisTurn = false;
	}

	public virtual void OncePerTurnClearNumbers() {}

	public virtual void MatchStarted() {}

	/// <summary>
	/// End of a regular turn; returns how long the mob's animation lasts.
	/// </summary>
	public virtual float TurnEnded()
	{
		return 0f;
	}

	public virtual float TurnEndedPowerup()
	{
		return 0f;
	}

	/// <summary>
	/// The mob rests on a bottom cell; true if it reacted.
	/// </summary>
	public virtual bool OnHitBottom()
	{
		return false;
	}

	/// <summary>
	/// Plays the mob's own death and returns its length. With updateWaitingAnim the board leaves the
	/// clean-up to the mob (DoRemoveTileAnimationDone).
	/// </summary>
	public virtual float DestroyAnimation(bool updateWaitingAnim)
	{
		return 0f;
	}

	public virtual bool HasDestroyAnimation()
	{
		return false;
	}

	public virtual void PlayTouchSound() {}

	public virtual float GetValue()
	{
		return 0f;
	}

	public virtual float GetMaxValue()
	{
		return 0f;
	}

	public virtual int GetInnerId()
	{
		return Constants.MAIN_TILE_OBJECT_NONE;
	}

	public virtual int GetInnerParam()
	{
		return 0;
	}

	public virtual IEnumerable<int> GetInnerIds()
	{
		return new int[0];
	}
}
