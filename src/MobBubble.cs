using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A bubble holding a fish of colour Param2 on a rescue-bubble level. It rises one cell at the end
/// of every turn; each fish of its colour matched next to it, and each power-up hit on one of its
/// cells, is one of the Param units of work that rescue it (GameBoard.GoalProgress). A bubble that
/// reaches the top of the screen is lost (GameBoard.BubbleLost keeps its params so it can be given
/// back at the bottom).
/// </summary>
public class MobBubble : MobBase
{
	protected int work = 0;
	protected bool done = false;

	public override void NeighborMatched(MainTile tile, List<MainTile> selected, List<MainTile> removed, bool preview)
	{
		if (!preview && tile.Object.Id == Constants.MAIN_TILE_OBJECT_MATCHABLE && tile.Param == obj.Param2)
		{
			addWork();
		}
	}

	public override void TileInsideHit(HexTile hex, List<MainTile> selected, List<MainTile> removed, List<MainTile> hit, bool preview)
	{
		if (!preview)
		{
			addWork();
		}
	}

	protected void addWork()
	{
		if (done)
		{
			return;
		}

		work++;
		obj.Hit();
		if (work >= GetMaxValue())
		{
			done = true;
			board.GoalProgress();
			board.RemoveMobMain(obj, true);
		}
	}

	public override float TurnEnded()
	{
		if (done)
		{
			return 0f;
		}

		foreach (MainTile t in obj.OccupiedTiles)
		{
			HexTile hex = t.Hex;
			if (hex != null && hex.GetNeighbor(HexTile.Direction.Top) == null)
			{
				done = true;
				board.BubbleLost(obj.Param, obj.Param2);
				board.RemoveMobMain(obj, true, false);
				return 0f;
			}
		}

		if (board.CanMobMove(obj, HexTile.Direction.Top) > 0)
		{
			board.MobMove(obj, HexTile.Direction.Top);
			return 0.3f;
		}
		return 0f;
	}

	public override float GetValue()
	{
		return work;
	}

	public override float GetMaxValue()
	{
		return Mathf.Max(1, obj.Param);
	}

	public override IEnumerable<int> GetInnerIds()
	{
		return new int[] { obj.Param2 };
	}
}
