using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Barrels: a static stack of barrels, as many as the level's param (at least one). Each turn in
/// which a neighbouring tile is matched or a power-up reaches it knocks one barrel off; the last one
/// removes the object with its score.
/// </summary>
public class MobBarrels : MobBase
{
	public override void Init(GameBoard board, MainObject obj, Constants.TileObject tileInfo, List<Constants.MainTileObjectTile> otherTiles, MobBase parent)
	{
		base.Init(board, obj, tileInfo, otherTiles, parent);
		hits = Mathf.Max(1, tileInfo.param);
	}

	public override void OncePerTurnClearNumbers()
	{
		hitThisTurn = false;
	}
}
