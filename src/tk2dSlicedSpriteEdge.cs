/*
 * Builds a 32-vertex mesh for a nine-sliced sprite. The first part is a 4x4 vertex grid whose
 * corner slices take a fixed size from the sprite's own world size and the border fractions, while
 * its middle stretches to dimensions. The second part is another 4x4 grid that wraps it in a ring
 * of eight quads dimensionsEdge wide. Build allocates the vertex, UV and color arrays, fills
 * indices, geometry and colors through the static helpers, then loads the mesh and sizes the box
 * collider from bounds cached during geometry generation. Property setters and SetBorder act only
 * on a changed value and route through UpdateGeometryImpl or UpdateIndices. UpdateGeometryImpl and
 * UpdateColorsImpl fall back to a full Build while the arrays are still unallocated.
 */
using UnityEngine;

/// <summary>
/// Sliced Sprite with edge region filled independently
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
[AddComponentMenu("2D Toolkit/Sprite/tk2dSlicedSpriteEdge")]
public class tk2dSlicedSpriteEdge : tk2dBaseSprite 
{
	/// <summary>
	/// This component owns the mesh: it is created in Awake or Build with DontSave and destroyed in
	/// OnDestroy. After Build each array below holds 32 entries: 0-15 are the inner grid and 16-31
	/// the ring grid, each stored row by row from the bottom and left to right.
	/// </summary>
	Mesh mesh;
	Vector2[] meshUvs;
	Vector3[] meshVertices;
	Color32[] meshColors;
	Vector3[] meshNormals;
	Vector4[] meshTangents;
	int[] meshIndices;
	

	/// <summary>
	/// Toggling rebuilds only the triangle list, leaving the centre quad out of the index buffer or
	/// putting it back; the vertices stay as they are.
	/// </summary>
	public bool BorderOnly 
	{
		get { return _borderOnly; }
		set { if (value != _borderOnly) { _borderOnly = value; UpdateIndices(); } }
	}
	
	[SerializeField] Vector2 _dimensions = new Vector2(50,50);
	
	/// <summary>
	/// Size of the stretched inner rectangle in texels, multiplied by the sprite's texelSize in
	/// geometry: 50 at texelSize 0.01 gives 0.5 local units before scale.
	/// </summary>
	public Vector2 dimensions 
	{
		get { return _dimensions; }
		set { 
			if (value != _dimensions) { 
				_dimensions = value;
				UpdateVertices();
				UpdateCollider();
			}
		}
	
	}
	
	[SerializeField] Vector2 _dimensionsEdge = new Vector2(50,50);
	
	/// <summary>
	/// Width of the surrounding ring, added to positions as-is in local units rather than
	/// multiplied by texelSize; it also widens the collider extents on each side.
	/// </summary>
	public Vector2 dimensionsEdge 
	{
		get { return _dimensionsEdge; }
		set { 
			if (value != _dimensionsEdge) { 
				_dimensionsEdge = value;
				UpdateVertices();
				UpdateCollider();
			}
		}
		
	}
	
	/// <summary>
	/// Fractions of the sprite definition's own width or height, used for both corner-slice size
	/// and UVs; writing these fields directly does not rebuild, unlike SetBorder.
	/// </summary>
	public float borderTop = 0.2f;
	public float borderBottom = 0.2f;
	public float borderLeft = 0.2f;
	public float borderRight = 0.2f;
	
	
	[SerializeField]	Anchor _anchor = Anchor.MiddleCenter;
	
	/// <summary>
	/// Decides where the pivot sits in the inner rectangle; the ring extends outward from that
	/// rectangle.
	/// </summary>
	public Anchor anchor { 
		get { return _anchor; }
		set { if (value != _anchor) { _anchor = value; UpdateVertices(); UpdateCollider(); } }
	}
	
	/// <summary>
	/// Returns early when all four borders are unchanged; otherwise UpdateVertices rebuilds
	/// geometry, which also refreshes the collider.
	/// </summary>
	public void SetBorder(float left, float bottom, float right, float top) {
		if (borderLeft == left && borderBottom == bottom && borderRight == right && borderTop == top)
			return;
		
		borderLeft = left;
		borderBottom = bottom;
		borderRight = right;
		borderTop = top;
		UpdateVertices();
	}

	[SerializeField] bool _borderOnly = false;
	
	
	// Cached for UpdateCollider
	Vector3 boundsCenter = Vector3.zero, boundsExtents = Vector3.zero;

	
	
	/// <summary>
	/// When set, Build converts the old data once through PermanentUpgradeLegacyMode.
	/// </summary>
	[SerializeField]	bool legacyMode = false; // from 2.0.0 -> 2.0.1, pivot point & scaled mode change
	[SerializeField]	protected bool _createBoxCollider = false;
	/// <summary>
	/// UpdateCollider resizes the existing BoxCollider or BoxCollider2D only while this is true;
	/// those references are looked up in Awake.
	/// </summary>
	public bool CreateBoxCollider { 
		get { return _createBoxCollider; }
		set { 
			if (_createBoxCollider != value) {
				_createBoxCollider = value;
				UpdateCollider();
			}
		}
	}
	
    
	void Awake() 
	{
		base.Awake();
	
        // trigger initialization				
		mesh = new Mesh();
		// DontSave keeps the runtime-created mesh out of saved scenes.
		mesh.hideFlags = HideFlags.DontSave;
		GetComponent<MeshFilter>().mesh = mesh;
		
		if (boxCollider == null) { boxCollider = GetComponent<BoxCollider>(); }
		if (boxCollider2D == null) { boxCollider2D = GetComponent<BoxCollider2D>(); }
		if (Collection) {
			// An out-of-range sprite id is reset to 0 before Build indexes the collection with it;
			// without a collection nothing is built yet.
			if (_spriteId < 0 || _spriteId >= Collection.Count) { _spriteId = 0;}
			Build();
		}
	}
	
	protected void OnDestroy() 
	{
		// A mesh created from code is an asset that outlives the component, so it is destroyed
		// explicitly.
		if (mesh) { Destroy(mesh); }
	}
	
	protected void SetColors(Color32[] dest) 
	{
		// One tint covers all 32 vertices, the inner grid and the ring alike.
		SetSpriteColorsEdge(dest, 0, 32, _color, collectionInst.premultipliedAlpha);
	}
	
	public static void SetSpriteColorsEdge(Color32[] dest, int offset, int numVertices, Color c, bool premulAlpha) 
	{
		if (premulAlpha)
		{
			// Color is a struct, so premultiplying changes only this copy: (1, 0.5, 0, 0.5)
			// becomes (0.5, 0.25, 0, 0.5) before conversion to bytes.
			c.r *= c.a;
			c.g *= c.a;
			c.b *= c.a;
		}
		
		Color32 c32 = c;
		for (int i = 0; i < numVertices; ++i) { dest[offset + i] = c32; }
	}
	
	protected void SetGeometry(Vector3[] vertices, Vector2[] uvs) 
	{
		tk2dSpriteDefinition sprite = CurrentSprite;
		// The collider keeps its current depth: z centre and half depth come from an existing
		// BoxCollider, otherwise 0 and 0.5.
		float cz = (boxCollider != null) ? boxCollider.center.z : 0.0f;
		float ex = (boxCollider != null) ? boxCollider.size.z * 0.5f : 0.5f;
		// This writes into the meshVertices and meshUvs fields and the cached bounds; Build passes
		// those same arrays in as parameters.
		SetSlicedSpriteGeomEdge(meshVertices, meshUvs, 0, out boundsCenter, out boundsExtents, sprite, _scale, dimensions, dimensionsEdge, new Vector2(borderLeft, borderBottom), new Vector2(borderRight, borderTop), anchor, cz, ex);
		// Sprites that aren't a plain four-position quad, or are flagged complexGeometry, end with
		// every vertex at the origin, so nothing visible is drawn.
		if (sprite.positions.Length != 4 || sprite.complexGeometry) {
			for (int i = 0; i < vertices.Length; ++i) {
				vertices[i] = Vector3.zero;
			}
		}
	}
	
	/// <summary>
	/// Writes 32 positions and UVs from offset, the inner grid and then the ring grid, and returns
	/// collider bounds. Any sprite without exactly four positions leaves the arrays untouched and
	/// the bounds at zero.
	/// </summary>
	public static void SetSlicedSpriteGeomEdge(Vector3[] pos, Vector2[] uv, int offset, out Vector3 boundsCenter, out Vector3 boundsExtents, tk2dSpriteDefinition spriteDef, Vector3 scale, Vector2 dimensions, Vector2 dimensionsEdge, Vector2 borderBottomLeft, Vector2 borderTopRight, Anchor anchor, float colliderOffsetZ, float colliderExtentZ)
	{
		boundsCenter = Vector3.zero;
		boundsExtents = Vector3.zero;
		
		if (spriteDef.positions.Length == 4) 
		{
			float dx = spriteDef.texelSize.x;
			float dy = spriteDef.texelSize.y;
			Vector3[] ps = spriteDef.positions;
			// Border sizes are fractions of the sprite quad's own size, not of dimensions:
			// borderLeft 0.2 on a 1-unit-wide sprite gives a 0.2-unit corner whatever dimensions
			// is.
			float wx = ps[1].x - ps[0].x; // world edge for border region
			float wy = ps[2].y - ps[0].y;
			float bty = borderTopRight.y * wy;
			float bby = borderBottomLeft.y * wy; 
			float btx = borderTopRight.x * wx;
			float blx = borderBottomLeft.x * wx;
			
			float px = dimensions.x * dx; // pixel position of border
			float py = dimensions.y * dy;
			
			float ax = 0;
			float ay = 0;
			
			// Anchor offsets are computed in whole texels: dimensions.x 51 with a centred anchor
			// gives (int)25.5 = 25, so ax = -25 and the pivot stays on a texel boundary.
			switch (anchor) {
				case Anchor.UpperLeft:
				case Anchor.MiddleLeft:
				case Anchor.LowerLeft:
					break;
				case Anchor.UpperCenter:
				case Anchor.MiddleCenter:
				case Anchor.LowerCenter:
					ax = -(int)(dimensions.x / 2.0f);
					break;
				case Anchor.UpperRight:
				case Anchor.MiddleRight:
				case Anchor.LowerRight:
					ax = -(int)(dimensions.x);
					break;
			}
			
			switch (anchor) {
				case Anchor.LowerLeft:
				case Anchor.LowerCenter:
				case Anchor.LowerRight:
					break;
				case Anchor.MiddleLeft:
				case Anchor.MiddleCenter:
				case Anchor.MiddleRight:
					ay = -(int)(dimensions.y / 2.0f);
					break;
				case Anchor.UpperLeft:
				case Anchor.UpperCenter:
				case Anchor.UpperRight:
					ay = -(int)(dimensions.y);
					break;
			}
			
			// Apply anchor
			ax *= dx;
			// Together with the line above, this converts the offsets to local units, e.g. -25 *
			// 0.01 = -0.25.
			ay *= dy;
			
			// Collider
			boundsCenter.Set(scale.x * (px * 0.5f + ax), scale.y * (py * 0.5f + ay), colliderOffsetZ);
			// Centre is the middle of the inner rectangle; extents add dimensionsEdge to each half
			// so the ring is covered. With MiddleCenter, 50 texels at 0.01, dimensionsEdge 0.1 and
			// unit scale: centre x = 0.25 - 0.25 = 0, extent x = 0.25 + 0.1 = 0.35.
			boundsExtents.Set(scale.x * (px * 0.5f + dimensionsEdge.x), scale.y * (py * 0.5f + dimensionsEdge.y), colliderExtentZ);
			//scale and offset the edge collider (px * 0.5f)
			
			Vector2[] uvs = spriteDef.uvs;
			// UV axes are taken as vectors from corner 0, so any orientation of the sprite's UV
			// quad is followed.
			Vector2 uvX = uvs[1] - uvs[0];
			Vector2 uvY = uvs[2] - uvs[0];
		
			// Positions
			//base mesh, standard 3x3 grid (my naming punishes easiness)
			Vector3 bLeft = new Vector3(ax,ay,0);
			// Row starts of the inner grid, each differing only in y: bottom, top of the bottom
			// border, bottom of the top border, top.
			Vector3[] xLines = new Vector3[4] 
			{
				bLeft,
				bLeft + new Vector3(0, bby),
				bLeft + new Vector3(0, py - bty),
				bLeft + new Vector3(0, py)
			};
			//edge mesh
			Vector3[] xLinesEdge = new Vector3[4] 
			{
				bLeft + new Vector3(0, -dimensionsEdge.y),
				bLeft + new Vector3(0, 0),
				bLeft + new Vector3(0, py),
				bLeft + new Vector3(0, py + dimensionsEdge.y)
			};
			
			// dest uvs for border lines
			//same here
			Vector2[] uvRows = new Vector2[4] {
				uvs[0],
				uvs[0] + uvY * borderBottomLeft.y,
				uvs[0] + uvY * (1.0f - borderTopRight.y),
				uvs[0] + uvY
			};
			// Fraction of each border that the ring samples.
			float BORDER = 0.5f;
			// Ring rows in UV: the outer rows sit half a border inside the sprite's bottom or top
			// edge, the inner rows on the edge itself. With borderBottom 0.2 the outer row is 0.1
			// up, so going outward V moves inward and the ring shows that texture strip mirrored.
			Vector2[] uvCols = new Vector2[4] {
				uvs[0] + uvY*borderBottomLeft.y*BORDER,
				uvs[0],
				uvs[0] + uvY,
				uvs[0]+uvY - uvY*borderTopRight.y*BORDER
			};
			
			//clutter the hell out, this is how it goes!
			for (int i = 0; i < 4; ++i) 
			{
				// Vertex index is offset + row * 4 + column; the columns are the left edge, end of
				// the left border, start of the right border and the right edge.
				pos[offset + (i<<2) + 0] = xLines[i];
				pos[offset + (i<<2) + 1] = xLines[i] + new Vector3(blx, 0, 0);
				pos[offset + (i<<2) + 2] = xLines[i] + new Vector3(px - btx, 0, 0);
				pos[offset + (i<<2) + 3] = xLines[i] + new Vector3(px, 0, 0);
				for (int k = 0; k < 4; ++k) {
					// Scale is applied after layout, so borders and the anchor offset scale along
					// with the rest.
					pos[offset + (i<<2) + k] = Vector3.Scale(pos[offset + (i<<2) + k], scale);
				}
				//base mesh's UVs:
				uv[offset + (i<<2) + 0] = uvRows[i];
				// UV columns mirror the position columns, with borders taken as fractions of the
				// sprite's UV width.
				uv[offset + (i<<2) + 1] = uvRows[i] + uvX * borderBottomLeft.x;
				uv[offset + (i<<2) + 2] = uvRows[i] + uvX * (1.0f - borderTopRight.x);
				uv[offset + (i<<2) + 3] = uvRows[i] + uvX;
			}
			//update the offset, so that we have the right one for the next calls:
			offset += 16;
			
			for (int i = 0; i < 4; ++i) 
			{
				// Ring grid columns are the ring's outer left, the inner rectangle's left and
				// right, and the outer right; its rows likewise extend dimensionsEdge below and
				// above.
				pos[offset + (i<<2) + 0] = xLinesEdge[i] + new Vector3(-dimensionsEdge.x, 0, 0);
				pos[offset + (i<<2) + 1] = xLinesEdge[i];
				pos[offset + (i<<2) + 2] = xLinesEdge[i] + new Vector3(px, 0, 0);
				pos[offset + (i<<2) + 3] = xLinesEdge[i] + new Vector3(px + dimensionsEdge.x, 0, 0);
				for (int k = 0; k < 4; ++k) {
					pos[offset + (i << 2) + k] = Vector3.Scale(pos[offset + (i << 2) + k], scale);
				}
				//edge mesh's UVs:
				uv[offset + (i<<2) + 0] = uvCols[i] + uvX * borderBottomLeft.x*BORDER;
				// Outer columns sample half a border inside the sprite's left or right UV edge and
				// inner columns the edge itself, the same mirrored strip as the rows.
				uv[offset + (i<<2) + 1] = uvCols[i];
				uv[offset + (i<<2) + 2] = uvCols[i] + uvX;
				uv[offset + (i<<2) + 3] = uvCols[i] + uvX - uvX * borderTopRight.x*BORDER;
			}
			
			
		}
	}
	
	private void SetIndices() 
	{		
		// The inner grid has 9 quads * 6 = 54 indices, or 48 without the centre; the ring adds 8
		// quads, for 102 or 96 in total.
		int numIndices = _borderOnly ? 48 : 54;
		numIndices += 48;// edge mesh, always border only
		
		meshIndices = new int[numIndices];
		SetSlicedSpriteIndicesEdge(meshIndices, 0, 0, CurrentSprite, _borderOnly);
	}
	
	/// <summary>
	/// Emits triangles from a fixed template over the 32-vertex layout, adding vStart to each index
	/// and packing output from offset; only four-position sprites produce any.
	/// </summary>
	public static void SetSlicedSpriteIndicesEdge(int[] indices, int offset, int vStart, tk2dSpriteDefinition spriteDef, bool borderOnly) 
	{
		if (spriteDef.positions.Length == 4) 
		{
		
			int[] stc = null; 
			
				// Template order: the eight outer quads of the inner grid (entries 0-47), the
				// centre quad (48-53), then the eight ring quads. Ring quads use inner vertices 0,
				// 3, 12 and 15 in place of the ring grid's own inner corners, which have the same
				// positions and UVs.
				stc = new int[] {
					0, 4, 1, 1, 4, 5,
					1, 5, 2, 2, 5, 6,
					2, 6, 3, 3, 6, 7,
					
					4, 8, 5, 5, 8, 9,
					6, 10, 7, 7, 10, 11,
					
					8, 12, 9, 9, 12, 13,
					9, 13, 10, 10, 13, 14,
					10, 14, 11, 11, 14, 15,
					
					//join both before and after this line to get a 4x4 mesh
					5, 9, 6, 6, 9, 10,
					
					//edge mesh

					16, 20, 17, 17, 20, 0,
					17, 0, 18, 18, 0, 3,
					18, 3, 19, 19, 3, 23,

					20, 24, 0, 0, 24, 12,
					3, 15, 23, 23, 15, 27,

					24, 28, 12, 12, 28, 29,
					12, 29, 15, 15, 29, 30,
					15, 30, 27, 27, 30, 31
				};
			
			for (int i = 0, j = 0, l = stc.Length; i < l; ++i) 
			{
				// With borderOnly the centre quad's six entries are skipped, and j keeps the
				// output packed so the ring follows directly at 48.
				if (borderOnly && i >= 48 && i < 54) continue;
				indices[offset + j++] = vStart + stc[i];
			}
		}
	}
	

	
	bool NearEnough(float value, float compValue, float scale) 
	{
		float diff = Mathf.Abs(value - compValue);
		// A relative test: values 0.004 apart at scale 1 pass. A zero scale yields infinity or
		// NaN, and both compare false.
		return Mathf.Abs(diff / scale) < 0.01f;
	}
	
	void PermanentUpgradeLegacyMode() 
	{
		tk2dSpriteDefinition sprite = CurrentSprite;
		float cx = sprite.untrimmedBoundsData[0].x;
		float cy = sprite.untrimmedBoundsData[0].y;
		float sx = sprite.untrimmedBoundsData[1].x;
		float sy = sprite.untrimmedBoundsData[1].y;
		
		// Infers the anchor from the untrimmed centre relative to the pivot: a centre at minus
		// half the height means the sprite hangs below the pivot, so an upper anchor; minus half
		// the width means a right anchor. No match logs an error and falls back to MiddleCenter.
		if (NearEnough(cx, 0,  sx) && NearEnough(cy, -0.5f * sy, sy)) {
			_anchor = Anchor.UpperCenter;
		}
		else if (NearEnough(cx, 0,  sx) && NearEnough(cy, 0, sy)) {
			_anchor = Anchor.MiddleCenter;
		}
		else if (NearEnough(cx, 0,  sx) && NearEnough(cy, 0.5f * sy, sy)) {
			_anchor = Anchor.LowerCenter;
		}
		else if (NearEnough(cx, -0.5f * sx,  sx) && NearEnough(cy, -0.5f * sy, sy)) {
			_anchor = Anchor.UpperRight;
		}
		else if (NearEnough(cx, -0.5f * sx,  sx) && NearEnough(cy, 0, sy)) {
			_anchor = Anchor.MiddleRight;
		}
		else if (NearEnough(cx, -0.5f * sx,  sx) && NearEnough(cy, 0.5f * sy, sy)) {
			_anchor = Anchor.LowerRight;
		}
		else if (NearEnough(cx, 0.5f * sx,  sx) && NearEnough(cy, -0.5f * sy, sy)) {
			_anchor = Anchor.UpperLeft;
		}
		else if (NearEnough(cx, 0.5f * sx,  sx) && NearEnough(cy, 0, sy)) {
			_anchor = Anchor.MiddleLeft;
		}
		else if (NearEnough(cx, 0.5f * sx,  sx) && NearEnough(cy, 0.5f * sy, sy)) {
			_anchor = Anchor.LowerLeft;
		}
		else {
			Debug.LogError("tk2dSlicedSprite (" + name + ") error - Unable to determine anchor upgrading from legacy mode. Please fix this manually.");
			_anchor = Anchor.MiddleCenter;
		}
		
		float texelWidth = (sx / sprite.texelSize.x);
		float texelHeight = (sy / sprite.texelSize.y);
		// The old scale moves into dimensions: a 1-unit width at texelSize 0.01 with scale.x 2
		// gives dimensions.x 200 and scale 1. Clearing legacyMode makes this run only once.
		_dimensions.x = _scale.x * texelWidth;
		_dimensions.y = _scale.y * texelHeight;
		_scale.Set(1,1,1);
		legacyMode = false;
	}

	// Called through build chain.
    public override void Build() 
	{ 
		// Versioning, upgrading to permanent changes.
		if (legacyMode) {
			PermanentUpgradeLegacyMode();
		}
		
		tk2dSpriteDefinition sprite = CurrentSprite;
		
        // 32 vertices, 16 for the inner grid and 16 for the ring; normals and tangents stay empty
        // unless the sprite definition has them.
        meshUvs = new Vector2[32];
        meshVertices = new Vector3[32];
        meshColors = new Color32[32];
        meshNormals = new Vector3[0];
        meshTangents = new Vector4[0];
        if (sprite.normals != null && sprite.normals.Length > 0) 
		{
            meshNormals = new Vector3[32];
        }
        if (sprite.tangents != null && sprite.tangents.Length > 0)
		{
            meshTangents = new Vector4[32];
        }
		
		// Indices first, then geometry, which also caches the collider bounds, then colours.
		SetIndices();
		SetGeometry(meshVertices, meshUvs);
		SetColors(meshColors);
		
        // mesh creation
        if (mesh == null) 
		{
            mesh = new Mesh();
		mesh.hideFlags = HideFlags.DontSave;
		}
        else {
            // Clearing drops the old triangles and assigning vertices before triangles keeps
            // indices from pointing past the vertex array.
            mesh.Clear();
        }
		

        mesh.vertices = meshVertices;
        mesh.colors32 = meshColors;
        mesh.uv = meshUvs;
        mesh.normals = meshNormals;
        mesh.tangents = meshTangents;
        mesh.triangles = meshIndices;

        mesh.RecalculateBounds();
        mesh.bounds = AdjustedMeshBounds(mesh.bounds, renderLayer);

        GetComponent<MeshFilter>().mesh = mesh;
		
		// Must follow SetGeometry, because it reads the bounds cached there.
		UpdateCollider();
		
		UpdateMaterial();	
	} 
	
	// <summary>Triggers a geometry update (vertex, uv, index buffers). Call this after manually changing geometry, before accessing the render layer bounds.</summary>
	protected override void UpdateGeometry() { UpdateGeometryImpl(); }
	// <summary>Triggers kit specific color storage update (color32 array generated specifically per kit). Note this doesn't change vertex colors, unless changeRenderOptions is true.</summary>	
	protected override void UpdateColors() { UpdateColorsImpl(); }	
	// <summary>Triggers a geometry update (vertex buffer). Call this after manually changing the vertices, before accessing the render layer bounds.</summary>
	protected override void UpdateVertices() { UpdateGeometryImpl(); }
	
	private void UpdateIndices() {
		// Does nothing before a mesh exists; only the triangle list changes.
		if (mesh != null) { 
			SetIndices();
			mesh.triangles = meshIndices;
		}
	}
	
	// Update the mesh color based on the sprite setting
	protected void UpdateColorsImpl() 
	{
		// An empty colour array means Build never ran, and Build fills colours itself.
		if (meshColors == null || meshColors.Length == 0) {
			Build();
		}
		else {
			SetColors(meshColors);
			mesh.colors32 = meshColors;
		}
	}
	
	// Update triangles depending on quad or slice update
	protected void UpdateGeometryImpl() {
		// Same fallback; otherwise geometry and indices are redone while colours are left as they
		// are.
		if (meshVertices == null || meshVertices.Length == 0) {
			Build();		
		} 
		else {
				SetGeometry(meshVertices, meshUvs);
				SetIndices();
			
			mesh.vertices = meshVertices;
			mesh.uv = meshUvs;
			mesh.normals = meshNormals;
			mesh.tangents = meshTangents;
			mesh.triangles = meshIndices;
		
			mesh.RecalculateBounds();
			mesh.bounds = AdjustedMeshBounds(mesh.bounds, renderLayer);
			UpdateCollider();
		}
	}
	
	protected override void UpdateCollider() {
		if (CreateBoxCollider) {
			if (CurrentSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics3D) {
				if (boxCollider != null) {
					// Size is twice the cached extents, covering the inner rectangle plus the
					// ring. Only the collider matching the sprite's physics engine is touched, and
					// only if it exists.
					boxCollider.size = 2 * boundsExtents;
					boxCollider.center = boundsCenter;
				}
			}
			else if (CurrentSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics2D) {
				if (boxCollider2D != null) {
					boxCollider2D.size = 2 * boundsExtents;
					boxCollider2D.center = boundsCenter;
				}
			}
		}
	}
	
	protected override void CreateCollider() {
		// Called through build chain, which will be called through UpdateCollider above
		UpdateCollider();
	}

	protected override void UpdateMaterial() {
		// Comparing sharedMaterial skips reassigning when the renderer already uses the sprite's
		// material.
		if (GetComponent<MeshRenderer>().sharedMaterial != collectionInst.spriteDefinitions[spriteId].materialInst)
		{
			GetComponent<MeshRenderer>().material = collectionInst.spriteDefinitions[spriteId].materialInst;
		}
	}
	
	protected override int GetCurrentVertexCount() {
		return 16;
	}

    // Handles reshape for sliced sprite
    public override void ReshapeBounds(Vector3 dMin, Vector3 dMax) 
	{
		// figure out necessary scale  first
		float MinSizeInPixels = 0.1f;
        // dMin and dMax shift the lower-left and upper-right corners in local space; they become a
        // new dimensions value plus a transform move that holds the far corner in place.
        tk2dSpriteDefinition def = CurrentSprite;
        Vector2 boundsDataExtents = new Vector2(_dimensions.x * def.texelSize.x, _dimensions.y * def.texelSize.y);
        // The first vector is the unscaled size in local units, the second the same size with
        // scale applied.
        Vector3 unitBoundsDataExtents = new Vector3(boundsDataExtents.x * _scale.x, boundsDataExtents.y * _scale.y);
        Vector3 offset = Vector3.zero;
        switch (_anchor) {
            case Anchor.LowerLeft:   offset.Set(0, 0, 0); break;
            case Anchor.LowerCenter: offset.Set(0.5f, 0, 0); break;
            case Anchor.LowerRight:  offset.Set(1, 0, 0); break;
            case Anchor.MiddleLeft:   offset.Set(0, 0.5f, 0); break;
            case Anchor.MiddleCenter: offset.Set(0.5f, 0.5f, 0); break;
            case Anchor.MiddleRight:  offset.Set(1, 0.5f, 0); break;
            case Anchor.UpperLeft:   offset.Set(0, 1, 0); break;
            case Anchor.UpperCenter: offset.Set(0.5f, 1, 0); break;
            case Anchor.UpperRight:  offset.Set(1, 1, 0); break;
        } 
        // Lower-left corner relative to the pivot: MiddleCenter on a 1x1 size gives (-0.5, -0.5).
        offset = Vector3.Scale(offset, unitBoundsDataExtents) * -1.0f; 

        Vector3 newUnitBoundsDataExtents = unitBoundsDataExtents + dMax - dMin;
        newUnitBoundsDataExtents.x /= boundsDataExtents.x;
        // New size divided by unscaled size gives the new effective scale.
        newUnitBoundsDataExtents.y /= boundsDataExtents.y;
        // A result under a tenth of a texel that also shrinks below the current scale is refused:
        // that axis keeps its scale and its dMin is zeroed.
        if (Mathf.Abs(boundsDataExtents.x * newUnitBoundsDataExtents.x) < def.texelSize.x * MinSizeInPixels &&
            Mathf.Abs(newUnitBoundsDataExtents.x) < Mathf.Abs(_scale.x)) {
            dMin.x = 0;
            newUnitBoundsDataExtents.x = _scale.x;
        }
        if (Mathf.Abs(boundsDataExtents.y * newUnitBoundsDataExtents.y) < def.texelSize.y * MinSizeInPixels &&
            Mathf.Abs(newUnitBoundsDataExtents.y) < Mathf.Abs(_scale.y)) {
            dMin.y = 0;
            newUnitBoundsDataExtents.y = _scale.y;
        }
        // Ratio of new to current scale, used as the dimensions multiplier; zero when the scale is
        // near zero.
        Vector2 newBoundsDataExtents = new Vector3(Mathf.Approximately(_scale.x, 0.0f) ? 0.0f : (newUnitBoundsDataExtents.x / _scale.x), Mathf.Approximately(_scale.y, 0.0f) ? 0.0f : (newUnitBoundsDataExtents.y / _scale.y));

        Vector3 localOffset = new Vector3(offset.x * newBoundsDataExtents.x, offset.y * newBoundsDataExtents.y);

        Vector3 tmpVec = dMin + offset - localOffset;
        tmpVec.z = 0.0f;
        // Example: dimensions 100x100, texelSize 0.01, unit scale, MiddleCenter, dMax (0.5, 0),
        // dMin zero. The ratio x is 1.5, offset -0.5 and localOffset -0.75, so the pivot moves
        // 0.25 right and the lower-left corner stays at -0.5.
        transform.position = transform.TransformPoint(tmpVec);
        // The dimensions setter rebuilds vertices and collider; dimensionsEdge is left unchanged.
        dimensions = new Vector2(_dimensions.x * newBoundsDataExtents.x, _dimensions.y * newBoundsDataExtents.y);
    }
}
