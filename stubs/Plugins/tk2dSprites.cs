// Stand-in for 2D Toolkit: the sprite classes (tk2dBaseSprite and its kinds), sprite definitions and the
// sprite collection. There is no art: one shared collection makes every sprite name on first use, a
// plain square, so the game's geometry code has data to work on. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class tk2dBaseSprite : MonoBehaviour
{
	public enum Anchor { LowerLeft, LowerCenter, LowerRight, MiddleLeft, MiddleCenter, MiddleRight, UpperLeft, UpperCenter, UpperRight }

	// The sprite a scene or prefab table names; taken up on Awake or first use.
	public string spriteName;
	[SerializeField] protected int _spriteId;
	[SerializeField] protected Color _color = new Color(1, 1, 1, 1);
	[SerializeField] protected Vector3 _scale = new Vector3(1, 1, 1);
	protected BoxCollider boxCollider;
	protected BoxCollider2D boxCollider2D;
	protected int renderLayer;

	protected void Awake()
	{
		Resolve();
		UpdateMaterial();
	}

	void Resolve()
	{
		if (string.IsNullOrEmpty(spriteName)) return;
		_spriteId = Collection.GetSpriteIdByName(spriteName);
		spriteName = null;
	}

	public tk2dSpriteCollectionData Collection { get { return tk2dSpriteCollectionData.shared; } }
	protected tk2dSpriteCollectionData collectionInst { get { return Collection; } }
	public int spriteId { get { Resolve(); return _spriteId; } }
	public tk2dSpriteDefinition CurrentSprite { get { return Collection.spriteDefinitions[spriteId]; } }
	public tk2dSpriteDefinition GetCurrentSpriteDef() { return CurrentSprite; }
	public int GetSpriteIdByName(string name) { return Collection.GetSpriteIdByName(name); }
	public string GetSpriteNameById(int id) { return Collection.spriteDefinitions[id].name; }

	public void SetSprite(string name) { SetSprite(Collection.GetSpriteIdByName(name)); }
	public void SetSprite(int id)
	{
		spriteName = null;
		_spriteId = id;
		Build();
	}

	public Color color { get { return _color; } set { _color = value; UpdateColors(); } }
	public Vector3 scale { get { return _scale; } set { _scale = value; UpdateVertices(); } }
	// Shows or hides the sprite's renderer.
	public bool Enabled { set { MeshRenderer r = GetComponent<MeshRenderer>(); if (r) r.enabled = value; } }

	// What the host's screen listing shows: the sprite name while it can be seen.
	internal string Describe()
	{
		MeshRenderer r = GetComponent<MeshRenderer>();
		if (r && !r.enabled || _color.a <= 0) return null;
		string n = GetSpriteNameById(spriteId);
		return n.Length == 0 ? null : n;
	}

	public virtual void Build() { UpdateMaterial(); UpdateGeometry(); }
	protected virtual void UpdateGeometry() { }
	protected virtual void UpdateColors() { }
	protected virtual void UpdateVertices() { }
	protected virtual void UpdateCollider() { }
	protected virtual void CreateCollider() { }
	protected virtual void UpdateMaterial()
	{
		MeshRenderer r = GetComponent<MeshRenderer>();
		if (r && r.sharedMaterial != CurrentSprite.materialInst) r.sharedMaterial = CurrentSprite.materialInst;
	}
	protected virtual int GetCurrentVertexCount() { return CurrentSprite.positions.Length; }
	public virtual void ReshapeBounds(Vector3 dMin, Vector3 dMax) { }
	protected static Bounds AdjustedMeshBounds(Bounds bounds, int renderLayer) { return bounds; }
}

public class tk2dSprite : tk2dBaseSprite
{
	public float Alpha { get { return _color.a; } }
}

public class tk2dSlicedSprite : tk2dBaseSprite
{
	public Vector2 dimensions = new Vector2(50, 50);
	public float borderLeft = 0.2f, borderRight = 0.2f;
}

public class tk2dClippedSprite : tk2dBaseSprite
{
	public Rect ClipRect = new Rect(0, 0, 1, 1);
}

public class tk2dGradientSprite : tk2dBaseSprite { }

public class tk2dSpriteDefinition
{
	public enum PhysicsEngine { Physics3D, Physics2D }
	public string name;
	// A square one unit wide, 100 texels a side: lower left, lower right, upper left, upper right.
	public Vector3[] positions = { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0) };
	public Vector2[] uvs = { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
	public int[] indices = { 0, 3, 1, 2, 3, 0 };
	public Vector2 texelSize = new Vector2(0.01f, 0.01f);
	public Vector3[] boundsData = { Vector3.zero, new Vector3(1, 1, 0) };
	public Vector3[] untrimmedBoundsData = { Vector3.zero, new Vector3(1, 1, 0) };
	public Vector3[] normals;
	public Vector4[] tangents;
	public bool complexGeometry;
	public PhysicsEngine physicsEngine;
	public Material materialInst;
}

public class tk2dSpriteCollectionData : Object
{
	internal static readonly tk2dSpriteCollectionData shared = new tk2dSpriteCollectionData();
	readonly Dictionary<string, int> ids = new Dictionary<string, int>();
	readonly Material material = new Material(Shader.Find("tk2d/BlendVertexColor"));
	public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];
	public bool premultipliedAlpha;

	// Id 0 is the unnamed sprite a table leaves unset.
	tk2dSpriteCollectionData() { name = "tk2dSpriteCollection"; GetSpriteIdByName(""); }

	public int Count { get { return spriteDefinitions.Length; } }

	// Every name exists: an unknown one is added.
	public int GetSpriteIdByName(string name)
	{
		int id;
		if (ids.TryGetValue(name, out id)) return id;
		id = spriteDefinitions.Length;
		System.Array.Resize(ref spriteDefinitions, id + 1);
		spriteDefinitions[id] = new tk2dSpriteDefinition { name = name, materialInst = material };
		return ids[name] = id;
	}

	public void UnloadTextures() { }
}

public static class tk2dSpriteGeomGen
{
	public static void SetSpriteColors(Color32[] dest, int offset, int numVertices, Color c, bool premulAlpha)
	{
		if (premulAlpha) { c.r *= c.a; c.g *= c.a; c.b *= c.a; }
		Color32 c32 = c;
		for (int i = 0; i < numVertices; ++i) dest[offset + i] = c32;
	}
}
