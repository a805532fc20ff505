/// <summary>
/// An item of a move-items-down level: it falls with the board and is taken off (and collected)
/// once it rests on a bottom cell. Its value is the rows it has come down.
/// </summary>
public class MobSheep : MobBase
{
	public override bool OnHitBottom()
	{
		board.RemoveMobMain(obj, true);
		return true;
	}

	public override float GetValue()
	{
		return obj.BaseTile.Y;
	}

	public override float GetMaxValue()
	{
		return board.GetHeight();
	}
}
