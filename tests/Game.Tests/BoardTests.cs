using UnityEngine;
using Xunit;

[Collection("Player state")]
public class BoardTests
{
	// Ink matchables share the plain matchables' layer; other pieces sit 500 units in front.
	[Theory]
	[InlineData(Constants.MAIN_TILE_OBJECT_MATCHABLE, 0f)]
	[InlineData(Constants.MAIN_TILE_OBJECT_MATCHABLE_INK, 0f)]
	[InlineData(Constants.MAIN_TILE_OBJECT_CORAL, -500f)]
	public void PieceDepthFollowsItsKind(int id, float z)
	{
		GameObject par = new GameObject("board");
		GameObject sprite = new GameObject("sprite");
		sprite.AddComponent<MainObjectScript>();
		MainObject piece = new MainObject(MainObject.ObjectType.Single, id, 1, 0, false);
		piece.Init(par, sprite);
		Assert.Equal(z, piece.BoardObj.transform.localPosition.z);
		Object.DestroyImmediate(par);
	}

	// Composite pieces lay out their cells by Top gravity's neighbours, in odd and even columns alike.
	[Fact]
	public void GravityTopNeighboursIgnoreTheBoardsGravity()
	{
		HexBoard top = new HexBoard(4, 4, HexTile.Gravity.Top), bottom = new HexBoard(4, 4, HexTile.Gravity.Bottom);
		foreach (int x in new[] { 1, 2 })
			foreach (HexTile.Direction d in HexTile.DIRECTIONS) {
				HexTile expected = top.GetTile(x, 1).GetNeighbor(d), n = bottom.GetTile(x, 1).GetNeighborGravityTop(d);
				Assert.Equal(expected.X + "," + expected.Y, n.X + "," + n.Y);
			}
	}
}
