using System.Collections.Generic;

/// <summary>
/// Coral: a static obstacle that breaks when a neighbouring tile is matched or a power-up reaches
/// it. RemoveMobMain gives its score, and the board counts it for collect goals and Stats.CCorals.
/// </summary>
public class MobCoral : MobBase
{
	protected bool isRemoved = false;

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
		if(!isRemoved) {
			isRemoved = true;
			board.RemoveMobMain(obj);
		}
	}
}
