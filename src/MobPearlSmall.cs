using System.Collections.Generic;

/// <summary>
/// Small pearl: a loose treasure collected (removed with its score, and counted for collect goals)
/// by a neighbouring match or a power-up. Bigger pearls take more hits, one per turn.
/// </summary>
public class MobPearlSmall : MobBase
{
	protected int hits = 1;
	protected bool hitThisTurn = false;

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
