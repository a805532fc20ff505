/// <summary>
/// Oyster: a chest that holds a small pearl unless the level gives it other contents.
/// </summary>
public class MobOyster : MobChest
{
	protected override void releaseDefault(int x, int y)
	{
		MainTile tile = board.ReplaceMainTile(Constants.MAIN_TILE_OBJECT_PEARL_SMALL, 0, 0, x, y);
		board.TileAdded(Constants.MAIN_TILE_OBJECT_PEARL_SMALL, tile.Param);
	}
}
