/// <summary>
/// A turtle to collect: it takes at most one hit a turn, from a match next to it or a power-up on
/// it, and is collected on the second. Its value is the part of it already done.
/// </summary>
public class MobTurtle : MobBase
{
	protected const int MAX_HITS = 2;

	public MobTurtle()
	{
		hits = MAX_HITS;
	}

	protected override void onLastHit()
	{
		obj.Hit();
		board.RemoveMobMain(obj, true);
	}

	public override float GetValue()
	{
		return (float)(MAX_HITS - hits) / MAX_HITS;
	}

	public override float GetMaxValue()
	{
		return 1f;
	}
}
