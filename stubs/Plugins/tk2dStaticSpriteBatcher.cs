// Stand-in for 2D Toolkit: tk2dStaticSpriteBatcher and tk2dBatchedSprite. Build merges the batched
// sprites' squares into one mesh (with vertex colours) in the object's MeshFilter.
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class tk2dStaticSpriteBatcher : MonoBehaviour
{
	public enum Flags { None = 0, GenerateCollider = 1 }

	public tk2dBatchedSprite[] batchedSprites;
	Flags flags = Flags.GenerateCollider;

	public void SetFlag(Flags flag, bool value) { flags = value ? flags | flag : flags & ~flag; }

	/// <summary>
	/// Build never reads flags, so GenerateCollider adds no collider here, unlike 2D Toolkit, whose
	/// build creates colliders when that flag is set.
	/// </summary>
	public void Build()
	{
		List<Vector3> verts = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		List<int> tris = new List<int>();
		Material mat = null;
		foreach (tk2dBatchedSprite bs in batchedSprites ?? new tk2dBatchedSprite[0])
		{
			tk2dSpriteDefinition def = bs.spriteCollection.spriteDefinitions[bs.spriteId];
			foreach (int i in def.indices) tris.Add(verts.Count + i);
			foreach (Vector3 p in def.positions) verts.Add(bs.relativeMatrix.MultiplyPoint(p));
			uvs.AddRange(def.uvs);
			mat = def.materialInst;
		}
		Color[] colors = new Color[verts.Count];
		for (int i = 0; i < colors.Length; i++) colors[i] = new Color(1, 1, 1, 1);
		Mesh mesh = new Mesh();
		mesh.vertices = verts.ToArray();
		mesh.uv = uvs.ToArray();
		mesh.colors = colors;
		mesh.triangles = tris.ToArray();
		mesh.RecalculateBounds();
		GetComponent<MeshFilter>().mesh = mesh;
		if (mat != null) GetComponent<MeshRenderer>().sharedMaterial = mat;
	}
}

public class tk2dBatchedSprite
{
	public tk2dSpriteCollectionData spriteCollection;
	public int spriteId;
	public Matrix4x4 relativeMatrix;
}
