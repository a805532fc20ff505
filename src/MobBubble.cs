using System.Collections.Generic;

/// <summary>
/// A bubble holding a fish of colour Param2 on a rescue-bubble level: freed like a netted fish (each
/// fish of its colour matched next to it, and each power-up hit on one of its cells, is one of the
/// Param units of work that rescue it), it rises one cell at the end of every turn. A bubble that
/// reaches the top of the screen is lost (GameBoard.BubbleLost keeps its params so it can be given
/// back at the bottom).
/// </summary>
public class MobBubble : MobCapturedStatic
{
	public override float TurnEnded()
	{
		if (freed)
		{
			return 0f;
		}

		foreach (MainTile t in obj.OccupiedTiles)
		{
			HexTile hex = t.Hex;
			if (hex != null && hex.GetNeighbor(HexTile.Direction.Top) == null)
			{
				freed = true;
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

	public override IEnumerable<int> GetInnerIds()
	{
		return new int[] { obj.Param2 };
	}
}
