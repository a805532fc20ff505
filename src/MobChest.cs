/// <summary>
/// Chest: a static container opened by a neighbouring match or a power-up. It goes with its score
/// and leaves its contents in its cell: the object the level gives it ([id, param, param2] in the
/// level file, or a start item: Param, Param2, Param3), otherwise a bomb effect for the board.
/// </summary>
public class MobChest : MobBase
{
	public MobChest()
	{
		hits = 1;
	}

	protected override void onLastHit()
	{
		int x = obj.BaseTile.X;
		int y = obj.BaseTile.Y;
		// Start items set only the object's params (GameBoard.onInitDone); the tile keeps the one it
		// was built with. They are already counted in the goals, other contents are not.
		bool fromStart = obj.Param != obj.BaseTile.Param;
		board.RemoveMobMain(obj);

		if(fromStart || tileInfo.param != 0) {
			if(Constants.getMAIN_TILE_OBJECTS().ContainsKey(obj.Param)) {
				MainTile tile = board.ReplaceMainTile(obj.Param, obj.Param2, obj.Param3, x, y);
				if(!fromStart) {
					board.TileAdded(tile.Object.Id, tile.Param);
				}
			}
		}
		else {
			releaseDefault(x, y);
		}
	}

	protected virtual void releaseDefault(int x, int y)
	{
		board.AddEffect(MainObject.ObjectEffect.Bomb);
	}
}
