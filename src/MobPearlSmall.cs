/// <summary>
/// Small pearl: a loose treasure collected (removed with its score, and counted for collect goals)
/// by a neighbouring match or a power-up. Bigger pearls take more hits, one per turn.
/// </summary>
public class MobPearlSmall : MobBase
{
	public MobPearlSmall()
	{
		hits = 1;
	}

	public override void OncePerTurnClearNumbers()
	{
		hitThisTurn = false;
	}
}
