using System.Collections.Generic;

/// <summary>
/// Anemone: removed like coral by a neighbouring match or a power-up, and counted for collect goals,
/// the score and Stats.CAnemones. Anemones multiply: at the end of a turn that removed none of
/// them, one anemone grows into a neighbouring cell that CanMainTileBeReplacedAnemone allows, and
/// TileAdded raises the targets of goals counted from the board.
/// </summary>
public class MobAnemone : MobBase
{
	protected static float SPREAD_TIME = 0.3f;

	// Shared by every anemone on the board, so only one of them spreads per turn.
	protected static bool removedThisTurn = false;
	protected static bool spreadThisTurn = false;

	public MobAnemone()
	{
		hits = 1;
	}

	public override void OncePerTurnClear()
	{
		base.OncePerTurnClear();
		removedThisTurn = false;
		spreadThisTurn = false;
	}

	protected override void onLastHit()
	{
		removedThisTurn = true;
		base.onLastHit();
	}

	public override float TurnEnded()
	{
		HexTile hex = obj.BaseTile.Hex;
		if(hits <= 0 || removedThisTurn || spreadThisTurn || hex == null) {
			return 0f;
		}

		List<HexTile> free = new List<HexTile>();
		foreach(HexTile it in hex.GetNeighbors(null, true)) {
			if(board.CanMainTileBeReplacedAnemone(board.GetMainTile(it.X, it.Y))) {
				free.Add(it);
			}
		}
		if(free.Count <= 0) {
			return 0f;
		}

		spreadThisTurn = true;
		HexTile to = Utils.GetRandomItem<HexTile>(free);
		MainTile tile = board.ReplaceMainTile(Constants.MAIN_TILE_OBJECT_ANEMONE, 0, 0, to.X, to.Y);
		board.TileAdded(Constants.MAIN_TILE_OBJECT_ANEMONE, tile.Param);

		return SPREAD_TIME;
	}
}
