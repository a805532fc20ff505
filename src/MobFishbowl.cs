/// <summary>
/// A glass bowl holding object Param (with Param2, Param3 as its params): the first hit breaks it
/// and leaves its content in its cell. Its value is the one object inside, which the board counts
/// towards a goal of that object.
/// </summary>
public class MobFishbowl : MobCage
{
	public MobFishbowl()
	{
		maxHits = hits = 1;
	}

	public override float GetValue()
	{
		return 1f;
	}
}
