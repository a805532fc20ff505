using System.Linq;
using UnityEngine;
using Xunit;

// The sliced panels of 2D Toolkit the game draws its windows with: their mesh follows the size, the
// border setting and the anchor.
[Collection("Player state")]
public class SpriteTests
{
	public SpriteTests()
	{
		EngineHost.Reset();
	}

	[Fact]
	public void RepeatedPanelLeavesOutItsCentreAndColoursEveryNewTile()
	{
		tk2dSlicedRepeatSprite panel = new GameObject("panel").AddComponent<tk2dSlicedRepeatSprite>();
		Mesh mesh = panel.GetComponent<MeshFilter>().mesh;
		int triangles = mesh.triangles.Length;

		panel.BorderOnly = true;
		Assert.Equal(triangles - 6, mesh.triangles.Length);

		panel.dimensions = new Vector2(400, 300);
		Assert.True(mesh.vertices.Length > 16);
		Assert.Equal(mesh.vertices.Length, mesh.colors32.Length);
		Assert.True(mesh.triangles.Max() < mesh.vertices.Length);
	}

	// An upper anchor hangs the panel below its point, a lower one stands it above, as tk2d's other
	// sliced sprites do.
	[Theory]
	[InlineData(tk2dBaseSprite.Anchor.UpperLeft, -0.5f, 0f)]
	[InlineData(tk2dBaseSprite.Anchor.LowerLeft, 0f, 0.5f)]
	public void EdgePanelSitsOnTheSideItsAnchorNames(tk2dBaseSprite.Anchor anchor, float bottom, float top)
	{
		tk2dSlicedSpriteEdge panel = new GameObject("panel").AddComponent<tk2dSlicedSpriteEdge>();
		panel.anchor = anchor;
		// The inner grid is the first 16 vertices; the 50 texel panel is 0.5 units high.
		Vector3[] inner = panel.GetComponent<MeshFilter>().mesh.vertices.Take(16).ToArray();
		Assert.Equal(bottom, inner.Min(v => v.y), 4);
		Assert.Equal(top, inner.Max(v => v.y), 4);
	}
}
