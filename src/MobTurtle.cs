using System.Collections.Generic;

/// <summary>
/// A turtle to collect: it takes at most one hit a turn, from a match next to it or a power-up on
/// it, and is collected on the second. Its value is the part of it already done.
/// </summary>
public class MobTurtle : MobBase
{
	protected const int MAX_HITS = 2;
	protected int hits = 0;
	protected bool hitThisTurn = false;

	public override void OncePerTurnClear()
	{
		hitThisTurn = false;
	}

	public override void NeighborMatched(MainTile tile, List<MainTile> selected, List<MainTile> removed, bool preview)
	{
		if (!preview)
		{
			hit();
		}
	}

	public override void TileInsideHit(HexTile hex, List<MainTile> selected, List<MainTile> removed, List<MainTile> hit, bool preview)
	{
		if (!preview)
		{
			this.hit();
		}
	}

	protected void hit()
	{
		if (hitThisTurn || hits >= MAX_HITS)
		{
			return;
		}

		hitThisTurn = true;
		hits++;
		obj.Hit();
		if (hits >= MAX_HITS)
		{
			board.RemoveMobMain(obj, true);
		}
	}

	public override float GetValue()
	{
		return (float)hits / MAX_HITS;
	}

	public override float GetMaxValue()
	{
		return 1f;
	}
}
