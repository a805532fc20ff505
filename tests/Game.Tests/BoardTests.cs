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
}
