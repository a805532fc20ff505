/*
 * Builds and maintains a mesh for a sliced sprite whose edge strips repeat the source texture
 * instead of stretching it. Build runs SetGeometry and SetSlicedRepeatSpriteGeom to lay out a 4x4
 * grid of corner and centre vertices, then appends one quad per tile along each edge strip. It
 * then colours the vertices and assigns the arrays to the mesh. The property setters and SetBorder
 * re-run this geometry path. UpdateCollider resizes an existing box collider from the bounds the
 * last geometry pass stored, so geometry must be regenerated before the mesh or collider is
 * refreshed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[AddComponentMenu("2D Toolkit/Sprite/tk2dSlicedRepeatSprite")]
[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class tk2dSlicedRepeatSprite : tk2dBaseSprite {
    /// <summary>
    /// Owned by this component: created in Awake or Build with DontSave and destroyed in OnDestroy.
    /// </summary>
    private Mesh mesh;
	
	/// <summary>
	/// Last output of the geometry pass: 16 grid entries plus four per edge tile; meshColors is
	/// reallocated to the same length.
	/// </summary>
	private Vector2[] meshUvs;
	private Vector3[] meshVertices;
	private Color32[] meshColors;
	/// <summary>
	/// Kept as zero-length arrays that Build and the geometry update assign to the mesh.
	/// </summary>
	private Vector3[] meshNormals;
	private Vector4[] meshTangents;
	private int[] meshIndices;

    [SerializeField] private Anchor _anchor;
	
    /// <summary>
    /// Size in texels: the geometry multiplies each component by the sprite's texel size, so 50 x
    /// 50 with texel size 0.02 gives a 1 x 1 local rectangle before scaling.
    /// </summary>
    [SerializeField] private Vector2 _dimensions = new Vector2(50.0f, 50.0f);
    [SerializeField] private bool _borderOnly = false;
	
    /// <summary>
    /// When set, the next Build converts the old scale-based sizing into anchor and dimensions once
    /// and clears this flag.
    /// </summary>
    [SerializeField] private bool legacyMode = false;

	/// <summary>
	/// Fractions of the source sprite's own width or height, not of the dimensions; 0.2 on a sprite
	/// 1 unit wide gives a 0.2-unit corner column at any size.
	/// </summary>
	public float borderTop = 0.2f, borderBottom = 0.2f, borderLeft = 0.2f, borderRight = 0.2f;
	
	/// <summary>
	/// Written by every geometry pass, already multiplied by the sprite scale, and read by
	/// UpdateCollider.
	/// </summary>
	private Vector3 boundsCenter = Vector3.zero, boundsExtents = Vector3.zero;

    public bool BorderOnly
    {
        get { return _borderOnly; }
        // Only the centre quad's indices depend on this flag and the vertex count stays the same,
        // so only the triangles are rebuilt.
        set { if (_borderOnly != value) { _borderOnly = value; UpdateIndices(); } }
    }

    public Vector2 dimensions
    {
        get { return _dimensions; }
        // Size and anchor change the stored bounds, so the collider is resized as well.
        set { if (value != _dimensions) { _dimensions = value; UpdateVertices(); UpdateCollider(); } }
    }

    public Anchor anchor
    {
        get { return _anchor; }
        set { if (value != _anchor) { _anchor = value; UpdateVertices(); UpdateCollider(); } }
    }
	
	/// <summary>
	/// Arguments run left, bottom, right, top; the collider is not touched here because the bounds
	/// come from dimensions and anchor, not from the borders.
	/// </summary>
	public void SetBorder(float left, float bottom, float right, float top) {
		if (borderLeft != left || borderBottom != bottom || borderRight != right || borderTop != top) {
        	borderLeft = left; borderBottom = bottom; borderRight = right; borderTop = top;
			UpdateVertices();
		}
	}
	
	[SerializeField]
    protected bool _createBoxCollider = false;
	
    public bool CreateBoxCollider
    {
        get { return _createBoxCollider; }
        set
        {
            if (_createBoxCollider != value)
            {
                _createBoxCollider = value;
                // This only resizes a collider already on the object; no collider component is
                // added.
                UpdateCollider();
            }
        }
    }

    // Use this for initialization
	void Awake() {
		base.Awake();

		// Create mesh, independently to everything else
		mesh = new Mesh();
		// DontSave keeps the generated mesh out of saved scenes; it is rebuilt from the serialized
		// fields instead.
		mesh.hideFlags = HideFlags.DontSave;
		GetComponent<MeshFilter>().mesh = mesh;
		
		// Picks up colliders already on the object so UpdateCollider can resize them.
		if (boxCollider == null) {
			boxCollider = GetComponent<BoxCollider>();
		}
		if (boxCollider2D == null) {
			boxCollider2D = GetComponent<BoxCollider2D>();
		}

    	// Without a collection there is no definition to build from, so the mesh stays empty; an
    	// out-of-range id is reset to 0 first because Build reads the current sprite.
    	if (Collection) {
    		// reset spriteId if outside bounds
            if (_spriteId < 0 || _spriteId >= Collection.Count) {
                _spriteId = 0;
            }
			
			Build();
        }
	}
	
	protected void OnDestroy()
	{
		if (mesh) {
            // The mesh is created in code and flagged DontSave, so it is destroyed together with
            // the component.
            Destroy(mesh);
		}
	}
	
	protected void SetColors(Color32[] dest)
	{
        // Writes the same colour to every entry, following the collection's premultiplied-alpha
        // setting, so the array length must equal the vertex count.
        tk2dSpriteGeomGen.SetSpriteColors(dest, 0, dest.Length, _color, collectionInst.premultipliedAlpha);
	}
	
	/// <summary>
	/// Returns new arrays: 16 grid vertices, then four per tile on the bottom, top, left and right
	/// strips, so callers must reassign them to the mesh. Only offset 0 is passed, and the grid is
	/// written into a 16-entry list.
	/// </summary>
	void SetSlicedRepeatSpriteGeom(out Vector3[] pos, out Vector2[] uv, out int[] indices, int offset, 
						  out Vector3 boundsCenter, out Vector3 boundsExtents,
						  tk2dSpriteDefinition spriteDef, Vector3 scale, Vector2 dimensions, Vector2 borderBottomLeft, Vector2 borderTopRight, Anchor anchor, float colliderOffsetZ, float colliderExtentZ)
    {	
		boundsCenter = Vector3.zero;
		boundsExtents = Vector3.zero;
		
        // Local space bounds of sprite
        // Undefined behaviour for rotated and trimmed sprites
        float dx = spriteDef.texelSize.x;
        float dy = spriteDef.texelSize.y;

        // Position coordinates are always full textures
        Vector3[] spritePos = spriteDef.positions;
        // Positions 0 and 1 of the definition span the source width, positions 0 and 2 its height.
        float x0 = spritePos[0].x;
        float x1 = spritePos[1].x;
        float y0 = spritePos[0].y;
        float y1 = spritePos[2].y;
        
        // Border thicknesses in local units from the source sprite's size, so corners keep their
        // native size; the Horizontal values are row heights, the Vertical values column widths.
        float borderHorizontalTop = borderTopRight.y * (y1 - y0);
        float borderHorizontalBottom = borderBottomLeft.y * (y1 - y0);
        float borderVerticalTop = borderTopRight.x * (x1 - x0);
        float borderVerticalBottom = borderBottomLeft.x * (x1 - x0);

        float width = dimensions.x * dx;
        float height = dimensions.y * dy;
        float anchorOffsetX = 0.0f;
        float anchorOffsetY = 0.0f;
        switch (anchor)
        {
            case Anchor.UpperLeft:
            case Anchor.MiddleLeft:
            case Anchor.LowerLeft:
                break;
            case Anchor.UpperCenter:
            case Anchor.MiddleCenter:
            case Anchor.LowerCenter:
                // Offsets are in whole texels: a width of 51 gives -(int)25.5 = -25 texels before
                // conversion to local units below.
                anchorOffsetX = -(int)(dimensions.x / 2);
                break;
            case Anchor.UpperRight:
            case Anchor.MiddleRight:
            case Anchor.LowerRight:
                anchorOffsetX = -(int)(dimensions.x);
                break;
        }

        switch (anchor)
        {
            case Anchor.UpperLeft:
            case Anchor.UpperCenter:
            case Anchor.UpperRight:
                anchorOffsetY = -(int)(dimensions.y);
                break;
            case Anchor.MiddleLeft:
            case Anchor.MiddleCenter:
            case Anchor.MiddleRight:
                anchorOffsetY = -(int)(dimensions.y / 2);
                break;
            case Anchor.LowerLeft:
            case Anchor.LowerCenter:
            case Anchor.LowerRight:
                // intentionally empty
                break;
        }

        anchorOffsetX *= dx;
        anchorOffsetY *= dy;

        // The bounds cover the full rectangle from its anchored lower-left corner, with depth
        // taken from the collider values passed in.
        boundsCenter.Set( scale.x * (width * 0.5f + anchorOffsetX), scale.y * (height * 0.5f + anchorOffsetY), colliderOffsetZ );
        boundsExtents.Set( scale.x * (width * 0.5f), scale.y * (height * 0.5f), colliderExtentZ );

        // Position vertices
        Vector2[] spriteUvs = spriteDef.uvs;
        // Every UV here is the first UV corner plus fractions of these two step vectors.
        Vector2 uvDiffX = spriteUvs[1] - spriteUvs[0];
        Vector2 uvDiffY = spriteUvs[2] - spriteUvs[0];


        // Row 0 sits at the anchored lowest y, and the rows above it are at the bottom border, at
        // height minus the top border, and at the full height.
        Vector3 topLeft = new Vector3(anchorOffsetX, anchorOffsetY, 0.0f);
        Vector3[] corner = {		// one per row
        	topLeft,
            topLeft + new Vector3(0, borderHorizontalBottom, 0),
            topLeft + new Vector3(0, height - borderHorizontalTop, 0),
            topLeft + new Vector3(0, height, 0),
        };
        Vector2[] cornerUV = { 		// one per row
         	spriteUvs[0],
            spriteUvs[0] + uvDiffY * borderBottomLeft.y,
            spriteUvs[0] + uvDiffY * (1.0f-borderTopRight.y),
            spriteUvs[0] + uvDiffY
        };
        

        // NUMBER OF VERTICES PER SPRITE
        List<Vector3> vert = new List<Vector3>(); for (int j=0; j<16; ++j) vert.Add(Vector3.zero);
        List<Vector2> UV = new List<Vector2>(); for (int j=0; j<16; ++j) UV.Add(Vector2.zero);
        
        // Vertex j*4+c is row j, column c; the columns are the left edge, the two inner border
        // lines and the right edge, and the UVs use the same fractions of the source.
        for (int j=0; j<4; j++) {
        	vert[offset+0+j*4] = corner[j];
        	vert[offset+1+j*4] = corner[j] + new Vector3(borderVerticalBottom, 0, 0);
        	vert[offset+2+j*4] = corner[j] + new Vector3(width-borderVerticalTop, 0, 0);
        	vert[offset+3+j*4] = corner[j] + new Vector3(width, 0, 0);
        	UV[offset+0+j*4] = cornerUV[j];
        	UV[offset+1+j*4] = cornerUV[j] + uvDiffX * borderBottomLeft.x;
        	UV[offset+2+j*4] = cornerUV[j] + uvDiffX * (1.0f-borderTopRight.x);
        	UV[offset+3+j*4] = cornerUV[j] + uvDiffX;
        }
        
        
		// NUMBER OF INDICES PER SPRITE
        List<int> ind = new List<int>();
		// The grid supplies only the four corner cells; the edge strips between them are covered
		// by the tile quads added below.
		ind.Add(0);  	ind.Add(4);  	ind.Add(1);
		ind.Add(1);  	ind.Add(4);  	ind.Add(5);

		ind.Add(2);  	ind.Add(6);  	ind.Add(3);
		ind.Add(3);  	ind.Add(6);  	ind.Add(7);
		
		
		ind.Add(8);  	ind.Add(12);  	ind.Add(9);
		ind.Add(9);  	ind.Add(12);  	ind.Add(13);

		ind.Add(10);	ind.Add(14);	ind.Add(11);
		ind.Add(11);	ind.Add(14);	ind.Add(15);

		// The centre cell (vertices 5, 6, 9, 10) is stretched once rather than tiled, and left out
		// when only the border is drawn.
		if (!_borderOnly) {
			ind.Add(5);		ind.Add(9);  	ind.Add(6);
			ind.Add(6);		ind.Add(9);  	ind.Add(10);
		}
		

		// new centre quads
		float totalUVwidth = (1f-borderBottomLeft.x-borderTopRight.x)*(x1 - x0);
		// This is the space between the two border columns; the loop fills it with tiles one
		// source middle-width long.
		float totalWidth = (width - borderVerticalBottom - borderVerticalTop);
		float step = totalUVwidth;
		
		// Walks the middle strip in steps of one unscaled texture middle-width; the last step is
		// clipped and its UV width shrunk by the same ratio, so the texture repeats instead of
		// stretching. Example: middle 1.0 wide, source middle 0.4, gives pieces 0.4, 0.4 and 0.2,
		// the last sampling half the UV span. A zero or negative step adds no tiles.
		for (float currentX=0; step > 0 && currentX < totalWidth; currentX += step) {
			int thisPart;
			float stepX = currentX + step;
			if (stepX > totalWidth) stepX=totalWidth;
			
			float thisPartPercent = (stepX - currentX)/step;
			
			Vector2 thisUVOffset = uvDiffX * (1-borderTopRight.x-borderBottomLeft.x) * thisPartPercent;
			
			// Tile vertices are appended after the grid, so each quad's indices take the list
			// count before its four vertices are added; the bottom strip tile comes first, then
			// the top.
			thisPart = vert.Count;
			ind.Add(thisPart+0);  	ind.Add(thisPart+2);  	ind.Add(thisPart+1);
			ind.Add(thisPart+1);  	ind.Add(thisPart+2);  	ind.Add(thisPart+3);
			
			vert.Add(corner[0] + new Vector3(borderVerticalBottom + currentX, 0, 0));
			vert.Add(corner[0] + new Vector3(borderVerticalBottom + stepX, 0, 0));
			vert.Add(corner[1] + new Vector3(borderVerticalBottom + currentX, 0, 0));
			vert.Add(corner[1] + new Vector3(borderVerticalBottom + stepX , 0, 0));
			
			UV.Add(cornerUV[0] + uvDiffX*borderBottomLeft.x);
			UV.Add(cornerUV[0] + uvDiffX*borderBottomLeft.x + thisUVOffset);
			UV.Add(cornerUV[1] + uvDiffX*borderBottomLeft.x);
			UV.Add(cornerUV[1] + uvDiffX*borderBottomLeft.x + thisUVOffset);
			
			thisPart = vert.Count;
			ind.Add(thisPart+0);  	ind.Add(thisPart+2);  	ind.Add(thisPart+1);
			ind.Add(thisPart+1);  	ind.Add(thisPart+2);  	ind.Add(thisPart+3);
			
			vert.Add(corner[2] + new Vector3(borderVerticalBottom + currentX, 0, 0));
			vert.Add(corner[2] + new Vector3(borderVerticalBottom + stepX, 0, 0));
			vert.Add(corner[3] + new Vector3(borderVerticalBottom + currentX, 0, 0));
			vert.Add(corner[3] + new Vector3(borderVerticalBottom + stepX , 0, 0));
			
			UV.Add(cornerUV[2] + uvDiffX*borderBottomLeft.x);
			UV.Add(cornerUV[2] + uvDiffX*borderBottomLeft.x + thisUVOffset);
			UV.Add(cornerUV[3] + uvDiffX*borderBottomLeft.x);
			UV.Add(cornerUV[3] + uvDiffX*borderBottomLeft.x + thisUVOffset);
		}
		
		// Same tiling for the left and right strips, now stepping in y through the space between
		// the bottom and top borders.
		totalUVwidth = (1f-borderBottomLeft.y-borderTopRight.y)*(y1 - y0);
		totalWidth = (height - borderHorizontalBottom - borderHorizontalTop);
		step = totalUVwidth;
		
		for (float currentY=0; step > 0 && currentY < totalWidth; currentY += step) {
			int thisPart;
			float stepY = currentY + step;
			if (stepY > totalWidth) stepY=totalWidth;
			
			float thisPartPercent = (stepY - currentY)/step;
			
			Vector2 thisUVOffset = uvDiffY * (1-borderTopRight.y-borderBottomLeft.y) * thisPartPercent;
			
			thisPart = vert.Count;
			ind.Add(thisPart+0);  	ind.Add(thisPart+2);  	ind.Add(thisPart+1);
			ind.Add(thisPart+1);  	ind.Add(thisPart+2);  	ind.Add(thisPart+3);
			
			// Left tiles span the left border column and right tiles the right border column, both
			// measured up from row 1.
			vert.Add(corner[1] + new Vector3(0, currentY, 0));
			vert.Add(corner[1] + new Vector3(borderVerticalBottom, currentY, 0));
			vert.Add(corner[1] + new Vector3(0, stepY, 0));
			vert.Add(corner[1] + new Vector3(borderVerticalBottom , stepY, 0));
			
			// UVs grow by the y offset of the clipped tile, so a half-height last tile samples
			// half of the source's middle height.
			UV.Add(cornerUV[1]+uvDiffX*0);
			UV.Add(cornerUV[1] + uvDiffX*borderBottomLeft.x);
			UV.Add(cornerUV[1] + thisUVOffset);
			UV.Add(cornerUV[1] + uvDiffX*borderBottomLeft.x + thisUVOffset);
			
			
			thisPart = vert.Count;
			ind.Add(thisPart+0);  	ind.Add(thisPart+2);  	ind.Add(thisPart+1);
			ind.Add(thisPart+1);  	ind.Add(thisPart+2);  	ind.Add(thisPart+3);
			
			vert.Add(corner[1] + new Vector3(width-borderVerticalTop, currentY, 0));
			vert.Add(corner[1] + new Vector3(width , currentY, 0));
			vert.Add(corner[1] + new Vector3(width-borderVerticalTop, stepY, 0));
			vert.Add(corner[1] + new Vector3(width , stepY, 0));
			
			UV.Add(cornerUV[1]+uvDiffX*(1-borderTopRight.x));
			UV.Add(cornerUV[1]+uvDiffX);
			UV.Add(cornerUV[1] + uvDiffX*(1-borderTopRight.x) + thisUVOffset);
			UV.Add(cornerUV[1] + uvDiffX + thisUVOffset);
		}
		
		
		// SCALE VERTCII
	    for (int i = 0; i < vert.Count; ++i)
		{
		    // Scale is applied once here, so the layout above works in unscaled units; the bounds
		    // were scaled separately.
		    vert[i] = Vector3.Scale (vert[i], scale);
		}
		
		indices = ind.ToArray();
		uv = UV.ToArray();
		pos = vert.ToArray();
    }
	
	/// <summary>
	/// Fills a caller-supplied array with 9 quads of a 4x4 grid, 54 indices each shifted by vStart;
	/// the centre quad comes last, so borderOnly drops just its 6 indices. Definitions without
	/// exactly 4 positions leave the array untouched.
	/// </summary>
	void SetSlicedSpriteIndices(int[] indices, int offset, int vStart, tk2dSpriteDefinition spriteDef, bool borderOnly) {
		if (spriteDef.positions.Length == 4) {	// if number of vertices = 4
			int[] ind = { 
					0,  4,  1,  1,  4,  5,
					1,  5,  2,  2,  5,  6,
					2,  6,  3,  3,  6,  7,
					
					4,  8,  5,  5,  8,  9,
					6,  10,  7,  7,  10,  11,
					
					8,  12,  9,  9,  12,  13,
					9,  13,  10,  10,  13,  14,
					10,  14,  11,  11,  14,  15,
					
					5,  9,  6,  6,  9,  10
				};
			int len = ind.Length;
			if (borderOnly)
				len -= 6;
			for (int i = 0; i < len; ++i) { indices[offset + i] = vStart + ind[i]; }
		}
	}

    protected void SetGeometry() {
		tk2dSpriteDefinition sprite = CurrentSprite;
        // Without a 3D box collider the bounds get depth centre 0 and half-depth 0.5.
        float colliderOffsetZ = (boxCollider != null) ? boxCollider.center.z : 0.0f;
        float colliderExtentZ = (boxCollider != null) ? boxCollider.size.z * 0.5f : 0.5f;
		SetSlicedRepeatSpriteGeom(out meshVertices, out meshUvs, out meshIndices, 0, out boundsCenter, out boundsExtents, sprite, _scale, dimensions, new Vector2(borderLeft, borderBottom), new Vector2(borderRight, borderTop), anchor, colliderOffsetZ, colliderExtentZ);
	}
	
    bool NearEnough(float value, float compValue, float scale)
    {
        float diff = Mathf.Abs(value - compValue);
        // True when the difference is under 1% of scale: 0.004 against 0 with scale 1 passes, 0.02
        // does not.
        return (Mathf.Abs(diff / scale) < (1.0f / 100.0f)) ? true : false;
    }
	
	/// <summary>
	/// Derives anchor and dimensions from the untrimmed bounds. Element 0 is read as an offset and
	/// compared with half of element 1: 0 means centred on that axis, minus half puts the pivot at
	/// the right or top edge, plus half at the left or bottom.
	/// </summary>
	void PermanentUpgradeLegacyMode() {
		// Use the old vertices to work out the anchor and dimensions
        tk2dSpriteDefinition spriteDef = CurrentSprite;

        Vector3 topLeft = spriteDef.untrimmedBoundsData[0];
        float x0 = topLeft.x;
        float y0 = topLeft.y;

        Vector3 size = spriteDef.untrimmedBoundsData[1];
        float x1 = size.x;
        float y1 = size.y;

        // Fuzzy equals the bounds with a certain allowed tolerance
        if (NearEnough(x0, 0.0f, x1) && NearEnough(y0, -y1 / 2.0f, y1))
        {
            _anchor = Anchor.UpperCenter;
        }
        else if (NearEnough(x0, 0.0f, x1) && NearEnough(y0, 0.0f, y1))
        {
            _anchor = Anchor.MiddleCenter;
        }
        else if (NearEnough(x0, 0.0f, x1) && NearEnough(y0, y1 / 2.0f, y1))
        {
            _anchor = Anchor.LowerCenter;
        }
        else if (NearEnough(x0, -x1 / 2.0f, x1) && NearEnough(y0, -y1 / 2.0f, y1))
        {
            _anchor = Anchor.UpperRight;
        }
        else if (NearEnough(x0, -x1 / 2.0f, x1) && NearEnough(y0, 0.0f, y1))
        {
            _anchor = Anchor.MiddleRight;
        }
        else if (NearEnough(x0, -x1 / 2.0f, x1) && NearEnough(y0, y1 / 2.0f, y1))
        {
            _anchor = Anchor.LowerRight;
        }
        else if (NearEnough(x0, x1 / 2.0f, x1) && NearEnough(y0, -y1 / 2.0f, y1))
        {
            _anchor = Anchor.UpperLeft;
        }
        else if (NearEnough(x0, x1 / 2.0f, x1) && NearEnough(y0, 0.0f, y1))
        {
            _anchor = Anchor.MiddleLeft;
        }
        else if (NearEnough(x0, x1 / 2.0f, x1) && NearEnough(y0, y1 / 2.0f, y1))
        {
            _anchor = Anchor.LowerLeft;
        }
        else
        {
            Debug.LogError("tk2dSlicedRepeatSprite (" + name + ") error - Unable to determine anchor upgrading from legacy mode. Please fix this manually.");
            // Falls back to a centred anchor so the sprite still builds after the error.
            _anchor = Anchor.MiddleCenter;
        }

        // Work out dimensions
        float spriteWidth = x1 / spriteDef.texelSize.x;
        float spriteHeight = y1 / spriteDef.texelSize.y;

        // The old scale is folded into the dimensions: a 1-unit-wide sprite with texel size 0.02
        // is 50 texels, and scale 2 makes 100; the scale is then reset to 1.
        _dimensions.x = _scale.x * spriteWidth;
        _dimensions.y = _scale.y * spriteHeight;
        _scale.Set(1, 1, 1);
        // Cleared so the upgrade runs only once.
        legacyMode = false;
	}
	
    /// <summary>
    /// Builds the sprite
    /// </summary>
    public override void Build()
    {
		if (legacyMode) {
			PermanentUpgradeLegacyMode();
		}
		
        tk2dSpriteDefinition sprite = CurrentSprite;
		
	
		// Placeholders: SetGeometry replaces the vertices, UVs and indices with arrays sized to
		// the actual tile count, and the colours are reallocated afterwards to match.
		meshUvs = new Vector2[16];
		meshVertices = new Vector3[16];
		meshColors = new Color32[16];
		meshNormals = new Vector3[0];
		meshTangents = new Vector4[0];
		
		SetGeometry();

		meshColors = new Color32[meshVertices.Length];
		SetColors(meshColors);

		// Create mesh
        if (mesh == null)
        {
            mesh = new Mesh();
            mesh.hideFlags = HideFlags.DontSave;
        }
        else
        {
            // Clearing first drops the old triangles, which may reference more vertices than the
            // new set.
            mesh.Clear();
        }
        mesh.vertices = meshVertices;
        mesh.colors32 = meshColors;
        mesh.uv = meshUvs;
        mesh.normals = meshNormals;
        mesh.tangents = meshTangents;
        mesh.triangles = meshIndices;
		mesh.RecalculateBounds();
		// Bounds are recalculated from the vertices first, then adjusted by the base class for the
		// render layer.
		mesh.bounds = AdjustedMeshBounds(mesh.bounds, renderLayer);
        
        GetComponent<MeshFilter>().mesh = mesh;
        
        // Collider and material come last because they read the bounds and the sprite just set.
        UpdateCollider();
    	UpdateMaterial();
    }

    protected override void UpdateGeometry() { UpdateGeometryImpl(); }
    protected override void UpdateColors() { UpdateColorsImpl(); }
    protected override void UpdateVertices() { UpdateGeometryImpl(); }

    void UpdateIndices()
    {
        if (mesh != null)
        {
            SetGeometry();
            // The vertices are not reassigned, which relies on the vertex count staying the same,
            // as it does when only the border-only flag changes.
            mesh.triangles = meshIndices;
        }
    }

    protected void UpdateColorsImpl()
    {
        // No colour array yet means the mesh was never built, so a full Build runs instead.
        if (meshColors == null || meshColors.Length == 0) {
        	Build();
        }
        else
        {
            SetColors(meshColors);
            mesh.colors32 = meshColors;
        }
    }

    protected void UpdateGeometryImpl()
    {
        // Empty vertex data means nothing was built yet, so a full Build creates the mesh.
        if (meshVertices == null || meshVertices.Length == 0) {
        	Build();
        } else {
			SetGeometry();
            // The tile count may have changed: colours follow the vertex count, and the old
            // triangles go before the new arrays are assigned.
            meshColors = new Color32[meshVertices.Length];
            SetColors(meshColors);
            mesh.Clear();
            mesh.vertices = meshVertices;
            mesh.colors32 = meshColors;
            mesh.uv = meshUvs;
            mesh.triangles = meshIndices;
            mesh.normals = meshNormals;
            mesh.tangents = meshTangents;
            mesh.RecalculateBounds(); 
		    mesh.bounds = AdjustedMeshBounds(mesh.bounds, renderLayer);
            UpdateCollider();
        }
    }
	
    protected override void UpdateCollider() {
		// Nothing happens unless the flag is set. Only a collider already found on the object is
		// resized, to twice the stored extents.
		if (CreateBoxCollider) {
	        if (CurrentSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics3D)
	        {
	            if (boxCollider != null)
	            {
	                boxCollider.size = 2 * boundsExtents;
	                boxCollider.center = boundsCenter;
	            }
	        }
	        else if (CurrentSprite.physicsEngine == tk2dSpriteDefinition.PhysicsEngine.Physics2D)
	        {
	            if (boxCollider2D != null)
	            {
	                boxCollider2D.size = 2 * boundsExtents;
	                boxCollider2D.center = boundsCenter;
	            }
	        }
        }
    }

    /// <summary>
    /// No collider component is created; the existing one, if any, is resized.
    /// </summary>
    protected override void CreateCollider() {
		UpdateCollider();	
	}
	
    protected override void UpdateMaterial() {
    	// The shared material is checked first, so the renderer's material is reassigned only when
    	// the sprite's material differs.
    	if (GetComponent<MeshRenderer>().sharedMaterial != collectionInst.spriteDefinitions[spriteId].materialInst) {
            GetComponent<MeshRenderer>().material = collectionInst.spriteDefinitions[spriteId].materialInst;
        }
    }

    protected override int GetCurrentVertexCount() {
        // Reports the fixed 4x4 grid size that Build first allocates.
        return 16;
    }

    // Only works for horizontal & vertical
    public override void ReshapeBounds(Vector3 dMin, Vector3 dMax) {
		// dMin and dMax move the lower-left and upper-right edges in local space. The new size
		// becomes a ratio against the current scale, the dimensions are multiplied by it, and the
		// transform moves so the lower-left corner shifts by dMin.
		float tolerance = 0.1f;
		
        tk2dSpriteDefinition sprite = CurrentSprite;
        // Unscaled local size of the sprite, then the same size with the sprite scale applied.
        Vector2 tiledTextureSize = new Vector2(_dimensions.x * sprite.texelSize.x, _dimensions.y * sprite.texelSize.y);
        Vector3 scaledTiledTextureSize = new Vector3(tiledTextureSize.x * _scale.x, tiledTextureSize.y * _scale.y);

        Vector3 anchorOffset = Vector3.zero;
        switch (_anchor) {
            case Anchor.LowerLeft:
                anchorOffset.Set(0, 0, 0);
                break;
            case Anchor.LowerCenter:
                anchorOffset.Set(0.5f, 0, 0);
                break;
            case Anchor.LowerRight:
                anchorOffset.Set(1, 0, 0);
                break;
            case Anchor.MiddleLeft:
                anchorOffset.Set(0, 0.5f, 0);
                break;
            case Anchor.MiddleCenter:
                anchorOffset.Set(0.5f, 0.5f, 0);
                break;
            case Anchor.MiddleRight:
                anchorOffset.Set(1, 0.5f, 0);
                break;
            case Anchor.UpperLeft:
                anchorOffset.Set(0, 1, 0);
                break;
            case Anchor.UpperCenter:
                anchorOffset.Set(0.5f, 1, 0);
                break;
            case Anchor.UpperRight:
                anchorOffset.Set(1, 1, 0);
                break;
        }
        // Local offset from the pivot to the lower-left corner: MiddleCenter at size 1 x 1 gives
        // (-0.5, -0.5).
        anchorOffset = Vector3.Scale(anchorOffset, scaledTiledTextureSize) * -1;

        Vector3 tiledScaledSize = scaledTiledTextureSize + dMax - dMin;
        // The new scaled size divided by the unscaled size gives the scale that would produce it.
        tiledScaledSize.x = tiledScaledSize.x / tiledTextureSize.x;
        tiledScaledSize.y = tiledScaledSize.y / tiledTextureSize.y;

        // Check if this is almost the same as zero
        if (Mathf.Abs(tiledTextureSize.x * tiledScaledSize.x) < sprite.texelSize.x * tolerance && Mathf.Abs(tiledScaledSize.x) < Mathf.Abs(_scale.x)) {
            // A result under a tenth of a texel that also shrinks the sprite is rejected; that
            // axis then keeps its size and does not move.
            dMin.x = 0.0f;
            tiledScaledSize.x = _scale.x;
        }
        if (Mathf.Abs(tiledTextureSize.y * tiledScaledSize.y) < sprite.texelSize.y * tolerance && Mathf.Abs(tiledScaledSize.y) < Mathf.Abs(_scale.y)) {
            dMin.y = 0.0f;
            tiledScaledSize.y = _scale.y;
        }
        // Ratio of the new scale to the current one, or 0 when the current scale is about 0.
        Vector2 boundScaleMultiplier = new Vector3(Mathf.Approximately(_scale.x, 0) ? 0 : tiledScaledSize.x / _scale.x,
                                                   Mathf.Approximately(_scale.y, 0) ? 0 : tiledScaledSize.y / _scale.y);
        Vector3 newAnchor = new Vector3(anchorOffset.x * boundScaleMultiplier.x, anchorOffset.y * boundScaleMultiplier.y);

        // Example: MiddleCenter, size 1 x 1, scale 1, dMin 0 and dMax (1,0,0) give multiplier
        // (2,1), new anchor (-1,-0.5) and a shift of (0.5,0). The pivot moves right half a unit
        // while the width doubles, so the left edge stays put.
        Vector3 reboundedMin = dMin + anchorOffset - newAnchor;
        reboundedMin.z = 0.0f;

        transform.position = transform.TransformPoint(reboundedMin);
        // Setting the property rebuilds the vertices and the collider.
        dimensions = new Vector2(_dimensions.x * boundScaleMultiplier.x,
                                    _dimensions.y * boundScaleMultiplier.y);
    }
}
