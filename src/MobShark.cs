using System.Collections.Generic;

/// <summary>
/// The shark of a feed-shark level: every fish matched next to it is eaten and moves the goal on
/// by one (GameBoard.GoalProgress).
/// </summary>
public class MobShark : MobBase
{
	public override void NeighborMatched(MainTile tile, List<MainTile> selected, List<MainTile> removed, bool preview)
	{
		if (!preview && tile.Object.Id == Constants.MAIN_TILE_OBJECT_MATCHABLE)
		{
			board.GoalProgress();
		}
	}
}
