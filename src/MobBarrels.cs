using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Barrels: a static stack of barrels, as many as the level's param (at least one). Each turn in
/// which a neighbouring tile is matched or a power-up reaches it knocks one barrel off; the last one
/// removes the object with its score.
/// </summary>
public class MobBarrels : MobBase
{
	protected int hits = 1;
	protected bool hitThisTurn = false;

	public override void Init(GameBoard board, MainObject obj, Constants.TileObject tileInfo, List<Constants.MainTileObjectTile> otherTiles, MobBase parent)
	{
		base.Init(board, obj, tileInfo, otherTiles, parent);
		hits = Mathf.Max(1, tileInfo.param);
	}

	public override void OncePerTurnClear()
	{
		hitThisTurn = false;
	}

	public override void OncePerTurnClearNumbers()
	{
		hitThisTurn = false;
	}

	public override void NeighborMatched(MainTile tile, List<MainTile> selected, List<MainTile> removed, bool preview)
	{
		if(!preview) {
			onHit();
		}
	}

	public override void TileInsideHit(HexTile hex, List<MainTile> selected, List<MainTile> removed, List<MainTile> hit, bool preview)
	{
		if(!preview) {
			onHit();
		}
	}

	protected void onHit()
	{
		if(hitThisTurn || hits <= 0) {
			return;
		}
		hitThisTurn = true;
		hits--;
		if(hits > 0) {
			obj.Hit();
		}
		else {
			board.RemoveMobMain(obj);
		}
	}
}
