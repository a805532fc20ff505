using System.Collections.Generic;

/// <summary>
/// The joker fish: a wildcard that matches any colour and stays on the board until it is matched
/// (in a chain or by a power-up), which collects it. At the end of every turn it swims one cell:
/// to the next of the scripted moves a tutorial gave it, else in a random free direction.
/// </summary>
public class MobJokerFish : MobBase
{
	protected List<Point> futureMoves = new List<Point>();
	protected bool collected = false;

	public void AddFutureMove(Point pt)
	{
		futureMoves.Add(pt);
	}

	public override void TileInsideMatched(MainTile tile, List<MainTile> selected, List<MainTile> removed, bool preview)
	{
		if (!preview && !collected)
		{
			collected = true;
			board.RemoveMobMain(obj, true);
		}
	}

	public override float TurnEnded()
	{
		HexTile from = obj.BaseTile.Hex;
		if (futureMoves.Count > 0 && from != null)
		{
			Point pt = futureMoves[0];
			futureMoves.RemoveAt(0);
			HexTile to = from.Board.GetTile(pt.x, pt.y);
			if (to != null && to != from)
			{
				HexTile.Direction dir = from.GetDirectionTowards(to);
				if (board.CanMobMove(obj, dir) > 0)
				{
					board.MobMove(obj, dir);
				}
			}
		}
		else
		{
			board.MobMoveRandom(obj);
		}
		// A move leaves the fish unstable until the board's mob shuffle has carried it over.
		return obj.IsStable ? 0f : 0.3f;
	}
}
