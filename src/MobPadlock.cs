/// <summary>
/// Padlock: a static lock that matches and power-ups leave alone. When a resting key ends a turn on
/// a neighbouring cell, the key and the padlock are both removed with their scores.
/// </summary>
public class MobPadlock : MobBase
{
	protected static float OPEN_TIME = 0.3f;

	public override float TurnEnded()
	{
		return checkKey();
	}

	public override float TurnEndedPowerup()
	{
		return checkKey();
	}

	protected float checkKey()
	{
		HexTile hex = obj.BaseTile.Hex;
		if(hex == null) {
			return 0f;
		}

		foreach(MainObject other in board.GetNeighboringObjects(hex)) {
			if(other.Id == Constants.MAIN_TILE_OBJECT_KEY && other.IsStable) {
				board.RemoveMobMain(other);
				board.RemoveMobMain(obj);
				return OPEN_TIME;
			}
		}

		return 0f;
	}
}
