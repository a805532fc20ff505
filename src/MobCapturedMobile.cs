/// <summary>
/// A netted fish that drifts one cell in a random free direction at the end of every turn; freed
/// like the static one.
/// </summary>
public class MobCapturedMobile : MobCapturedStatic
{
	public override float TurnEnded()
	{
		if (!freed)
		{
			board.MobMoveRandom(obj);
		}
		// A move leaves the object unstable until the board's mob shuffle has carried it over.
		return obj.IsStable ? 0f : 0.3f;
	}
}
