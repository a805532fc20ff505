using UnityEngine;

/// <summary>
/// A boss (BossS1..BossS8) on a defeat-boss level. Every matched tile next to it and every hit on
/// one of its cells costs the level's boss health one point (GameBoard.BossDamage); the boss that
/// takes the last point is removed.
/// </summary>
public class MobBoss : MobBase
{
	protected bool defeated = false;

	protected override void onHit(bool preview)
	{
		if (preview || defeated)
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
