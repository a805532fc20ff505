/// <summary>
/// Coral: a static obstacle that breaks when a neighbouring tile is matched or a power-up reaches
/// it. RemoveMobMain gives its score, and the board counts it for collect goals and Stats.CCorals.
/// </summary>
public class MobCoral : MobBase
{
	public MobCoral()
	{
		hits = 1;
	}
}
