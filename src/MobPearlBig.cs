/// <summary>
/// Big pearl: a small pearl that takes two hits, in two different turns, to collect.
/// </summary>
public class MobPearlBig : MobPearlSmall
{
	public MobPearlBig()
	{
		hits = 2;
	}
}
