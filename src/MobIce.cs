using System.Collections.Generic;

/// <summary>
/// Ice: foreground that freezes the object under it (its tile type prevents removal). Matching the
/// frozen fish, or a power-up reaching the cell, breaks the ice and frees the fish, which stays in
/// place. RemoveMobFg counts it for collect goals, progress and Stats.CIce.
/// </summary>
public class MobIce : MobBase
{
	protected bool isRemoved = false;

	public override void TileInsideMatched(MainTile tile, List<MainTile> selected, List<MainTile> removed, bool preview)
	{
		melt(preview);
	}

	public override void TileInsideHitEffect(HexTile hex, List<MainTile> selected, List<MainTile> removed, List<MainTile> effectTiles, bool preview)
	{
		melt(preview);
	}

	protected void melt(bool preview)
	{
		if(preview || isRemoved) {
			return;
		}
		isRemoved = true;

		board.RemoveMobFg(obj);
		MainTile mainTile = board.GetMainTile(obj.BaseTile.X, obj.BaseTile.Y);
		if(mainTile != null) {
			mainTile.Object.Unfreeze();
		}
		// RemoveMobFg only clears the layer, so the ice takes its own object away.
		obj.FadeOut();
	}
}
