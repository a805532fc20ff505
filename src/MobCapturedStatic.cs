using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A fish of colour Param2 caught in a net on a rescue-matchables level. Each fish of that colour
/// matched next to it, and each power-up hit on it, counts one of the Param hits it needs; then
/// the net opens, the fish is rescued (GameBoard.GoalProgress) and the net leaves the board.
/// </summary>
public class MobCapturedStatic : MobBase
{
	protected int work = 0;
	protected bool freed = false;

	public override void NeighborMatched(MainTile tile, List<MainTile> selected, List<MainTile> removed, bool preview)
	{
		if (!preview && tile.Object.Id == Constants.MAIN_TILE_OBJECT_MATCHABLE && tile.Param == obj.Param2)
		{
			onHit(preview);
		}
	}

	protected override void onHit(bool preview)
	{
		if (preview || freed)
		{
			return;
		}

		work++;
		obj.Hit();
		if (work >= GetMaxValue())
		{
			freed = true;
			board.GoalProgress();
			board.RemoveMobMain(obj, true);
		}
	}

	public override float GetValue()
	{
		return work;
	}

	public override float GetMaxValue()
	{
		return Mathf.Max(1, obj.Param);
	}
}
