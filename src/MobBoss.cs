using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A boss (BossS1..BossS8) on a defeat-boss level. Every matched tile next to it and every hit on
/// one of its cells costs the level's boss health one point (GameBoard.BossDamage); the boss that
/// takes the last point is removed.
/// </summary>
public class MobBoss : MobBase
{
	protected bool defeated = false;

	public override void NeighborMatched(MainTile tile, List<MainTile> selected, List<MainTile> removed, bool preview)
	{
		if (!preview)
		{
			damage();
		}
	}

	public override void TileInsideHit(HexTile hex, List<MainTile> selected, List<MainTile> removed, List<MainTile> hit, bool preview)
	{
		if (!preview)
		{
			damage();
		}
	}

	protected void damage()
	{
		if (defeated)
		{
			return;
		}

		obj.Hit();
		if (board.BossDamage(1))
		{
			defeated = true;
			board.RemoveMobMain(obj, true);
		}
	}
}
