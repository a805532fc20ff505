/// <summary>
/// Piranha: takes three hits, at most one per turn, from neighbouring matches or power-ups. At the
/// end of every turn in which it was not hit it swims one cell in a random free direction, trading
/// places with the fish there (MobMoveRandom).
/// </summary>
public class MobPiranha3 : MobBase
{
	protected static float MOVE_TIME = 0.3f;

	public MobPiranha3()
	{
		hits = 3;
	}

	public override void OncePerTurnClearNumbers()
	{
		hitThisTurn = false;
	}

	public override float TurnEnded()
	{
		// Off-screen cells have no hex, and the board cannot move a mob there.
		if(hits <= 0 || hitThisTurn || obj.BaseTile.Hex == null || board.CanMobMove(obj).Count <= 0) {
			return 0f;
		}
		board.MobMoveRandom(obj);
		return MOVE_TIME;
	}
}
