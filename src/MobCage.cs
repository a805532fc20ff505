using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A cage holding object Param (with Param2, Param3 as its params). It takes at most one hit a
/// turn, from a match next to it or a power-up on it; after its last hit it breaks and leaves the
/// object it held in its cell.
/// </summary>
public class MobCage : MobBase
{
	protected int maxHits = 3;

	public MobCage()
	{
		hits = maxHits;
	}

	public override void Init(GameBoard board, MainObject obj, Constants.TileObject tileInfo, List<Constants.MainTileObjectTile> otherTiles, MobBase parent)
	{
		base.Init(board, obj, tileInfo, otherTiles, parent);
		// The board gives a param-less tile a random colour id; a container given no content holds
		// nothing (a level's start params may still fill it).
		if (tileInfo.param == 0)
		{
			obj.Param = Constants.MAIN_TILE_OBJECT_EMPTY;
		}
	}

	protected override void onLastHit()
	{
		int x = obj.BaseTile.X;
		int y = obj.BaseTile.Y;
		obj.Hit();
		board.RemoveMobMain(obj, true);

		Constants.MainTileObject inner;
		if (Constants.getMAIN_TILE_OBJECTS().TryGetValue(GetInnerId(), out inner) && inner.tileType != (int)MainTile.TileType.Empty)
		{
			board.ReplaceMainTile(GetInnerId(), GetInnerParam(), obj.Param3, x, y);
		}
	}

	public override float GetValue()
	{
		return maxHits - hits;
	}

	public override float GetMaxValue()
	{
		return maxHits;
	}

	public override int GetInnerId()
	{
		return obj.Param;
	}

	public override int GetInnerParam()
	{
		return obj.Param2;
	}
}
