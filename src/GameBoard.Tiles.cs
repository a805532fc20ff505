/*
 * Builds the background, foreground and main-layer tile objects of a hex match board and gives
 * bounds-checked access to the board's per-cell grids, which are flat arrays shared through the
 * width and height fields. Layer setup goes from initBgTile or initFgTile to initTileSingle or
 * initTileComposite, which destroy whatever occupies the target cells, create a MainTile with a
 * MainObject, store it in the layer array and finally attach a mob through initMob. The match
 * rules (canTileBeMatched, canTileBeRemoved, doMatchTilesMatch) read the background and foreground
 * layers at the same coordinates to decide whether a main tile can join or leave a chain.
 * addSelectedTile grows the selection chain and draws connectors. updateMobTileInsideMatchFuture
 * turns the remove board into preview calls on mobs. Further helpers place effect tiles and choose
 * match text and screen shake by chain length.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public partial class GameBoard : GameBoardBase, IEventListener {

	// board creation
	
	protected MainTile initBgTile(Constants.TileObject info, int x, int y)
	{
		// put empty here
		if(info.id == Constants.BACKGROUND_TILE_OBJECT_EMPTY) {
			// The empty cell gets an Empty tile and an empty object placed straight into the
			// background array, with no Init call with a container or position and no mob, unlike
			// the single and composite paths.
			MainTile mTile = new MainTile(hexBoard);
			mTile.SetPosition(x, y);
			mTile.Type = MainTile.TileType.Empty;
			MainObject mObj = new MainObject(MainObject.ObjectType.Empty, Constants.MAIN_TILE_OBJECT_EMPTY, 0, 0, info.generatedItem);
			mObj.IsStatic = false; // otherwise is caught in the next fall down test
			mObj.IsStable = true; // so that it doesn't appear inside future match
			mObj.InitSingle(mTile);
			mTile.Object = mObj;
			
			SetBgTile(x, y, mTile);
			
			return mTile;
		}
		
		// The id indexes the background object table; an entry whose objectType is neither single
		// nor composite makes this method return null without touching the array.
		Constants.MainTileObject objectInfo = Constants.getBACKGROUND_TILE_OBJECTS()[info.id];
		if(objectInfo.objectType == Constants.TILE_OBJECT_TYPE_SINGLE) {
			// The same builders serve both layers, so the target array and container passed here
			// decide which layer receives the tile.
			return initTileSingle(info, objectInfo, x, y, bgTiles, bgTileCont);
		}
		else
		if(objectInfo.objectType == Constants.TILE_OBJECT_TYPE_COMPOSITE) {
			return initTileComposite(info, objectInfo, x, y, bgTiles, bgTileCont);
		}
		return null;
	}
	
	/// <summary>
	/// Mirrors initBgTile for the foreground layer, using the foreground empty id, the foreground
	/// object table, fgTiles and fgTileCont.
	/// </summary>
	protected MainTile initFgTile(Constants.TileObject info, int x, int y)
	{
		// put empty here
		if(info.id == Constants.FOREGROUND_TILE_OBJECT_EMPTY) {
			MainTile mTile = new MainTile(hexBoard);
			mTile.SetPosition(x, y);
			mTile.Type = MainTile.TileType.Empty;
			MainObject mObj = new MainObject(MainObject.ObjectType.Empty, Constants.MAIN_TILE_OBJECT_EMPTY, 0, 0, info.generatedItem);
			mObj.IsStatic = false; // otherwise is caught in the next fall down test
			mObj.IsStable = true; // so that it doesn't appear inside future match
			mObj.InitSingle(mTile);
			mTile.Object = mObj;
			
			SetFgTile(x, y, mTile);
			
			return mTile;
		}
		
		Constants.MainTileObject objectInfo = Constants.getFOREGROUND_TILE_OBJECTS()[info.id];
		if(objectInfo.objectType == Constants.TILE_OBJECT_TYPE_SINGLE) {
			return initTileSingle(info, objectInfo, x, y, fgTiles, fgTileCont);
		}
		else
		if(objectInfo.objectType == Constants.TILE_OBJECT_TYPE_COMPOSITE) {
			return initTileComposite(info, objectInfo, x, y, fgTiles, fgTileCont);
		}
		return null;
	}
	
	public List<int> GetAllMatchableIds()
	{
		return GameUtils.GetAllMatchableIds(level);
	}
	
	public int GetRandomMatchableId()
	{
		return GameUtils.GetRandomMatchableId(level);
	}
	
	public int GetRandomMatchableInkId()
	{
		return Utils.GetRandomItem<int>(matchablesInk);
	}
	
	public int GetRandomMatchableIdExcluding(List<int> exclude)
	{
		// Draws up to 100 random ids and returns the first not in exclude; if all 100 are
		// excluded, for example when exclude lists every matchable id, the last line returns an
		// unfiltered draw that may be excluded.
		for(int i = 0; i < 100; ++i) {
			int rand = GetRandomMatchableId();
			if(!exclude.Contains(rand)) {
				return rand;
			}
		}
		return GetRandomMatchableId();
	}
	
	protected void initTileParams(MainTile tile, Constants.TileObject tileInfo, Constants.MainTileObject info)
	{
		// A Param of 0 means the tile colour is left to chance, so a random matchable id is
		// chosen.
		if(tile.Param == 0) {
			tile.Param = GetRandomMatchableId();
		}
		// Only the plain matchable object has its Param limited to MAX_MATCHABLES_COUNT; other
		// object ids keep a Param above that bound unchanged.
		if(info.id == Constants.MAIN_TILE_OBJECT_MATCHABLE && tile.Param > Constants.MAX_MATCHABLES_COUNT) {
			tile.Param = GetRandomMatchableId();
		}
		
		// Param2 is always copied from the tile info, with no randomisation or range check.
		tile.Param2 = tileInfo.param2;
	}
	
	protected MainTile initTileSingle(Constants.TileObject tileInfo, Constants.MainTileObject info, int x, int y, MainTile[] arr, GameObject cont, MobBase parent = null, GameObject existingObject = null)
	{
		// destroy already existing tile
		MainTile existingTile = get2dArrayMT(arr, x, y);
		// The old object at this cell is destroyed before the new tile overwrites the array slot,
		// so replacing a tile doesn't leave its object behind.
		if(existingTile != null && existingTile.Object != null) {
			existingTile.Object.Destroy();
		}

		Vector2 pos = GetCenterPositionFromCoordinates(x, y);
		
		MainTile mTile = new MainTile(hexBoard);
		// Param has to be set before initTileParams, which tests it for 0 to decide whether to
		// randomise.
		mTile.Param = tileInfo.param;
		initTileParams(mTile, tileInfo, info);
		mTile.SetPosition(x, y);
		mTile.Type = MainTile.GetTileTypeFromTileTypeId(info.tileType);

		// The object is built from the tile's Param and Param2 after initTileParams, so a randomly
		// chosen colour reaches the object too.
		MainObject mObj = new MainObject(MainObject.ObjectType.Single, info.id, mTile.Param, mTile.Param2, tileInfo.generatedItem);
		mObj.IsStatic = info.isStatic;
		mObj.InitSingle(mTile);
		mObj.Init(cont, pos.x, pos.y, existingObject);
		
		mTile.Object = mObj;
		
		// The tile is stored in the layer array before initMob runs; the mob is the last thing
		// attached.
		set2dArrayMT(arr, x, y, mTile);
			
		mObj.Mob = initMob(mObj, tileInfo, info, parent);
	
		return mTile;
	}
	
	protected MainTile initTileComposite(Constants.TileObject tileInfo, Constants.MainTileObject info, int x, int y, MainTile[] arr, GameObject cont, MobBase parent = null)
	{
		// Each extra cell of a composite is reached by walking from the base hex along that
		// entry's direction list with GetNeighborGravityTop, for example directions [a, b] step
		// once toward a, then once toward b; once a step returns null the walk stops and that cell
		// is dropped.
		HexTile baseHex = hexBoard.GetTile (x, y, false);
		List<HexTile> baseList = new List<HexTile>();
		baseList.Add(baseHex);
		foreach(Constants.MainTileObjectTile otherTile in info.otherTiles) {
			HexTile cellHex = baseHex;
			foreach(int dir in otherTile.direction) {
				if(cellHex != null) {
					cellHex = cellHex.GetNeighborGravityTop((HexTile.Direction)dir);
				}
			}
			if(cellHex != null) {
				baseList.Add(cellHex);
			}
		}
		// Every covered cell, the base included, has its current object destroyed before the
		// composite is placed.
		foreach(HexTile hex in baseList) {
			MainTile curTile = get2dArrayMT(arr, hex.X, hex.Y);
			if(curTile != null && curTile.Object != null) {
				curTile.Object.Destroy();
			}
		}
		
		// The base hex is removed so that the rest of the list holds only the linked cells built
		// below.
		if(baseList.Count > 0) {
			baseList.RemoveAt(0);
		}
		
		Vector2 pos = GetCenterPositionFromCoordinates(x, y);
		
		MainTile mTile = new MainTile(hexBoard);
		mTile.Param = tileInfo.param;
		initTileParams(mTile, tileInfo, info);
		mTile.SetPosition(x, y);
		mTile.Type = MainTile.GetTileTypeFromTileTypeId(info.tileType);
		MainObject mObj = new MainObject(MainObject.ObjectType.Composite, info.id, mTile.Param, mTile.Param2, tileInfo.generatedItem);
		mObj.IsStatic = info.isStatic;
		// A single MainObject is shared by the base tile and every linked tile, and the linked
		// tiles copy the base tile's type, Param and Param2.
		set2dArrayMT(arr, x, y, mTile);
		
		mTile.Object = mObj;
		// The list passed to InitComposite has the base tile first, followed by the linked tiles
		// in walk order.
		List<MainTile> list = new List<MainTile>();
		list.Add(mTile);
		
		foreach(HexTile hex in baseList) {
			MainTile linkedTile = new MainTile(hexBoard);
			linkedTile.Type = MainTile.GetTileTypeFromTileTypeId(info.tileType);
			linkedTile.Param = mTile.Param;
			linkedTile.Param2 = mTile.Param2;
			linkedTile.Object = mObj;
			set2dArrayMT(arr, hex.X, hex.Y, linkedTile);
			linkedTile.SetPosition(hex.X, hex.Y);
			
			list.Add(linkedTile);
		}
		
		// The per-id offset is given in cell units and scaled by HEX_X_DIFF and HEX_Y_DIFF; an
		// offset of (0.5, 1) becomes (0.5*HEX_X_DIFF, HEX_Y_DIFF).
		Vector2 offset = MainObject.GetOffsetFromTileObjectId(info.id);
		offset = new Vector2(offset.x * HEX_X_DIFF, offset.y * HEX_Y_DIFF);
		mObj.InitComposite(list, mTile, offset);
		
		// Init comes after InitComposite and never reuses an existing object, unlike
		// initTileSingle.
		mObj.Init(cont, pos.x, pos.y, null);	
		
		mObj.Mob = initMob(mObj, tileInfo, info, parent);
		
		return mTile;
	}
	
	/// <summary>
	/// Maps an object id to a new mob instance; all eight boss ids share MobBoss, and an id not
	/// listed gets a null mob, so Init runs only for a created mob.
	/// </summary>
	protected MobBase initMob(MainObject obj, Constants.TileObject tileInfo, Constants.MainTileObject info, MobBase parent)
	{
		MobBase result = null;
		
		if(info.id == Constants.MAIN_TILE_OBJECT_BARRELS) {
			result = new MobBarrels();
		}
		else
		if(info.id == Constants.MAIN_TILE_OBJECT_PIRANHA) {
			result = new MobPiranha3();
		}
		else
		if(info.id == Constants.MAIN_TILE_OBJECT_CAPTURED_MATCHABLE_MOBILE) {
			result = new MobCapturedMobile();
		}
		else
		if(info.id == Constants.MAIN_TILE_OBJECT_CAPTURED_MATCHABLE_STATIC) {
			result = new MobCapturedStatic();
		}
		else
		if(info.id == Constants.MAIN_TILE_OBJECT_CHAMELEON_FISH) {
			result = new MobChameleonFish();
		}
		else
		if(info.id == Constants.MAIN_TILE_OBJECT_PIG) {
			result = new MobPig();
		}
		else
		if(info.id == Constants.MAIN_TILE_OBJECT_CORAL) {
			result = new MobCoral();
		}
		else
		if(info.id == Constants.MAIN_TILE_OBJECT_ANEMONE) {
			result = new MobAnemone();
		}
		else
		if(info.id == Constants.MAIN_TILE_OBJECT_CHEST) {
			result = new MobChest();
		}
		else
		if(info.id == Constants.MAIN_TILE_OBJECT_BUBBLE) {
			result = new MobBubble();
		}
		else
		if(info.id == Constants.MAIN_TILE_OBJECT_FISHBOWL) {
			result = new MobFishbowl();
		}
		else
		if(info.id == Constants.MAIN_TILE_OBJECT_OYSTER) {
			result = new MobOyster();
		}
		else
		if(info.id == Constants.MAIN_TILE_OBJECT_PEARL_SMALL) {
			result = new MobPearlSmall();
		}
		else
		if(info.id == Constants.MAIN_TILE_OBJECT_PEARL_BIG) {
			result = new MobPearlBig();
		}
		else
		if(info.id == Constants.MAIN_TILE_OBJECT_SHARK) {
			result = new MobShark();
		}
		else
		if(info.id == Constants.MAIN_TILE_OBJECT_TURTLE) {
			result = new MobTurtle();
		}
		else
		if(info.id == Constants.MAIN_TILE_OBJECT_SHEEP) {
			result = new MobSheep();
		}
		else
		if(info.id == Constants.MAIN_TILE_OBJECT_JOKER_FISH) {
			result = new MobJokerFish();
		}
		else
		if(info.id == Constants.MAIN_TILE_OBJECT_PADLOCK) {
			result = new MobPadlock();
		}
		else
		if(info.id == Constants.MAIN_TILE_OBJECT_CAGE) {
			result = new MobCage();
		}
		else
		if(info.id == Constants.FOREGROUND_TILE_OBJECT_ICE) {
			result = new MobIce();
		}
		else
		if(info.id == Constants.BACKGROUND_TILE_OBJECT_SEAWEED) {
			result = new MobSeaweed();
		}
		else
		if(info.id == Constants.MAIN_TILE_OBJECT_BOSS_S1) {
			result = new MobBoss();
		}
		else
		if(info.id == Constants.MAIN_TILE_OBJECT_BOSS_S2) {
			result = new MobBoss();
		}
		else
		if(info.id == Constants.MAIN_TILE_OBJECT_BOSS_S3) {
			result = new MobBoss();
		}
		else
		if(info.id == Constants.MAIN_TILE_OBJECT_BOSS_S4) {
			result = new MobBoss();
		}
		else
		if(info.id == Constants.MAIN_TILE_OBJECT_BOSS_S5) {
			result = new MobBoss();
		}
		else
		if(info.id == Constants.MAIN_TILE_OBJECT_BOSS_S6) {
			result = new MobBoss();
		}
		else
		if(info.id == Constants.MAIN_TILE_OBJECT_BOSS_S7) {
			result = new MobBoss();
		}
		else
		if(info.id == Constants.MAIN_TILE_OBJECT_BOSS_S8) {
			result = new MobBoss();
		}
		
		if(result != null) {
			result.Init(this, obj, tileInfo, info.otherTiles, parent);
		}
		
		return result;
	}
	
	
	// functions
	
	protected int getIndex(int x, int y)
	{
		// Row-major index into the flat grids; on a board 9 wide, (2, 3) maps to 3*9+2 = 29.
		return y*width+x;
	}
	
	protected bool get2dArrayB(bool[] arr, int x, int y)
	{
		// Coordinates off the board read as false here and as null in the reference-type getters,
		// and the setters silently ignore them, so callers can probe neighbours without range
		// checks.
		if(x < 0 || y < 0 || x >= width || y >= height) {
			return false;
		}
		return arr[getIndex(x, y)];
	}
	
	protected void set2dArrayB(bool[] arr, int x, int y, bool val)
	{
		if(x < 0 || y < 0 || x >= width || y >= height) {
			return;
		}
		arr[getIndex(x, y)] = val;
	}
	
	protected void clear2dArrayB(bool[] arr, bool val)
	{
		// The clear helpers skip the bounds test because i and j stay within width and height, and
		// every one of the width*height cells is written.
		for(int i = 0; i < width; ++i) {
			for(int j = 0; j < height; ++j) {
				arr[getIndex(i, j)] = val;
			}
		}
	}
	
	protected MistScript get2dArrayMS(MistScript[] arr, int x, int y)
	{
		if(x < 0 || y < 0 || x >= width || y >= height) {
			return null;
		}
		return arr[getIndex(x, y)];
	}
	
	protected void set2dArrayMS(MistScript[] arr, int x, int y, MistScript val)
	{
		if(x < 0 || y < 0 || x >= width || y >= height) {
			return;
		}
		arr[getIndex(x, y)] = val;
	}
	
	protected void clear2dArrayMS(MistScript[] arr, MistScript val)
	{
		for(int i = 0; i < width; ++i) {
			for(int j = 0; j < height; ++j) {
				arr[getIndex(i, j)] = val;
			}
		}
	}
	
	protected void clear2dArrayEH(EffectHighlightScript[] arr, EffectHighlightScript val)
	{
		for(int i = 0; i < width; ++i) {
			for(int j = 0; j < height; ++j) {
				arr[getIndex(i, j)] = val;
			}
		}
	}
	
	protected TileShuffleInfo get2dArrayTS(TileShuffleInfo[] arr, int x, int y)
	{
		if(x < 0 || y < 0 || x >= width || y >= height) {
			return null;
		}
		return arr[getIndex(x, y)];
	}
	
	protected void set2dArrayTS(TileShuffleInfo[] arr, int x, int y, TileShuffleInfo val)
	{
		if(x < 0 || y < 0 || x >= width || y >= height) {
			return;
		}
		arr[getIndex(x, y)] = val;
	} 
	
	protected TileRemoveInfo get2dArrayTR(TileRemoveInfo[] arr, int x, int y)
	{
		if(x < 0 || y < 0 || x >= width || y >= height) {
			return null;
		}
		return arr[getIndex(x, y)];
	}
	
	protected void set2dArrayTR(TileRemoveInfo[] arr, int x, int y, TileRemoveInfo val)
	{
		if(x < 0 || y < 0 || x >= width || y >= height) {
			return;
		}
		arr[getIndex(x, y)] = val;
	}
	
	protected MainTile get2dArrayMT(MainTile[] arr, int x, int y)
	{
		if(x < 0 || y < 0 || x >= width || y >= height) {
			return null;
		}
		return arr[getIndex(x, y)];
	}
	
	protected void set2dArrayMT(MainTile[] arr, int x, int y, MainTile val)
	{
		if(x < 0 || y < 0 || x >= width || y >= height) {
			return;
		}
		arr[getIndex(x, y)] = val;
	}
	
	protected void clear2dArrayMT(MainTile[] arr, MainTile val)
	{
		for(int i = 0; i < width; ++i) {
			for(int j = 0; j < height; ++j) {
				arr[getIndex(i, j)] = val;
			}
		}
	}
	
	public MainTile GetMainTile(int x, int y)
	{
		return get2dArrayMT(mainTiles, x, y);
	}

	public void SetMainTile(int x, int y, MainTile info)
	{
		set2dArrayMT(mainTiles, x, y, info);
	}
	
	public MainTile GetBgTile(int x, int y)
	{
		return get2dArrayMT(bgTiles, x, y);
	}
	
	public void SetBgTile(int x, int y, MainTile info)
	{
		set2dArrayMT(bgTiles, x, y, info);
	}
	
	public MainTile GetFgTile(int x, int y)
	{
		return get2dArrayMT(fgTiles, x, y);
	}
	
	public void SetFgTile(int x, int y, MainTile info)
	{
		set2dArrayMT(fgTiles, x, y, info);
	}
	
	protected TileRemoveInfo getRemoveTile(int x, int y)
	{
		return get2dArrayTR(tileRemoveBoard, x, y);
	}
	
	protected void setRemoveTile(int x, int y, TileRemoveInfo val)
	{
		set2dArrayTR(tileRemoveBoard, x, y, val);
		// Every write sets removeBoardChanged, including each of the cell writes done by
		// clearRemoveTiles.
		removeBoardChanged = true;
	}
	
	protected void clearRemoveTiles(int val)
	{
		for(int i = 0; i < width; ++i) {
			for(int j = 0; j < height; ++j) {
				// Each cell gets a new TileRemoveInfo bound to its hex and seeded with val, so no
				// two cells share an info object.
				TileRemoveInfo info = new TileRemoveInfo();
				info.Init(hexBoard.GetTile(i, j, false), val);
				setRemoveTile(i, j, info);
			}
		}
	}
	
	protected TileShuffleInfo getShuffleTile(int x, int y)
	{
		return get2dArrayTS(tileShuffleBoard, x, y);
	}
	
	protected void setShuffleTile(int x, int y, TileShuffleInfo val)
	{
		set2dArrayTS(tileShuffleBoard, x, y, val);
	}
	
	protected void clearShuffleTiles()
	{
		for(int i = 0; i < width; ++i) {
			for(int j = 0; j < height; ++j) {
				TileShuffleInfo info = new TileShuffleInfo();
				info.Init(hexBoard.GetTile(i, j, true));
				setShuffleTile(i, j, info);
			}
		}
	}
	
	public Vector2 GetDirectionOffsetGravityTop(HexTile.Direction dir)
	{
		// Offsets are measured from the cell at (width/2, height/2); on a 9 by 11 board that is
		// (4, 5). The result is the position difference between that cell and its neighbour in
		// dir.
		HexTile tile = hexBoard.GetTile(width/2, height/2, false);
		Vector2 basePos = GetCenterPositionFromCoordinates(tile.X, tile.Y);
		tile = tile.GetNeighborGravityTop(dir, false);
		Vector2 offsetPos = GetCenterPositionFromCoordinates(tile.X, tile.Y);
		
		return offsetPos-basePos;
	}
	
	public Vector2 GetDirectionOffset(HexTile.Direction dir)
	{
		HexTile tile = hexBoard.GetTile(width/2, height/2, false);
		Vector2 basePos = GetCenterPositionFromCoordinates(tile.X, tile.Y);
		tile = tile.GetNeighbor(dir, false);
		Vector2 offsetPos = GetCenterPositionFromCoordinates(tile.X, tile.Y);
		
		return offsetPos-basePos;
	}
	
	public Vector2 GetTilesOffset(MainTile from, MainTile to)
	{
		// Returns the vector from the centre of from to the centre of to, in the same space as
		// GetCenterPositionFromCoordinates.
		Vector2 fromPos = GetCenterPositionFromCoordinates(from.X, from.Y);
		Vector2 toPos = GetCenterPositionFromCoordinates(to.X, to.Y);
		
		return toPos-fromPos;
	}
	
	public bool CanCoordsBeMatched(int x, int y)
	{
		MainTile tile = GetMainTile(x, y);
		// Coordinates can join a chain only if the tile is matchable and, with specials allowed,
		// not blocked in either layer.
		return canTileBeMatched(tile) && canTileBeRemoved(tile, true);
	}
	
	protected bool canTileBeMatched(MainTile tile)
	{
		if(tile == null) {
			return false;
		}
		
		// Only the foreground PreventMatch blocks matching here; background blocking is left to
		// canTileBeRemoved.
		if(tile.Type == MainTile.TileType.Matchable || tile.Type == MainTile.TileType.MatchableSpecial) {
			MainTile fgTile = GetFgTile(tile.X, tile.Y);
			if(fgTile != null) {
				if(fgTile.Type == MainTile.TileType.PreventMatch) {
					return false;
				}
			}
			return true;
		}
		return false;
	}
	
	protected bool doMatchTilesMatch(MainTile lastTile, MainTile thisTile)
	{
		// A MatchableSpecial with the any-param matches every tile; otherwise tiles match on equal
		// Param, so 3 and 3 match while 3 and 4 don't.
		if((lastTile.Type == MainTile.TileType.MatchableSpecial && lastTile.Param == Constants.TILE_PARAM_MATCHABLE_ANY) ||
				(thisTile.Type == MainTile.TileType.MatchableSpecial && thisTile.Param == Constants.TILE_PARAM_MATCHABLE_ANY))
		{
			return true;
		}
		
		if(lastTile.Param == thisTile.Param) {
			return true;
		}
		return false;
	}
	
	protected bool canTileBeRemoved(MainTile tile, bool specialEnabled = false)
	{
		if(tile == null) {
			return false;
		}
		
		// Without specialEnabled a MatchableSpecial is never removable; a PreventRemove or
		// PreventMatch tile in either layer blocks removal.
		if(tile.Type == MainTile.TileType.Matchable || (specialEnabled && tile.Type == MainTile.TileType.MatchableSpecial)) {
			MainTile bgTile = GetBgTile(tile.X, tile.Y);
			if(bgTile != null) {
				if(bgTile.Type == MainTile.TileType.PreventRemove || bgTile.Type == MainTile.TileType.PreventMatch) {
					return false;
				}
			}
			MainTile fgTile = GetFgTile(tile.X, tile.Y);
			if(fgTile != null) {
				if(fgTile.Type == MainTile.TileType.PreventRemove || fgTile.Type == MainTile.TileType.PreventMatch) {
					return false;
				}
			}
			return true;
		}
		return false;
	}
	
	protected bool isPreventRemove(int x, int y)
	{
		// Same layer test as canTileBeRemoved, but applied to raw coordinates without checking the
		// main tile's type.
		MainTile bgTile = GetBgTile(x, y);
		if(bgTile != null) {
			if(bgTile.Type == MainTile.TileType.PreventRemove || bgTile.Type == MainTile.TileType.PreventMatch) {
				return true;
			}
		}
		MainTile fgTile = GetFgTile(x, y);
		if(fgTile != null) {
			if(fgTile.Type == MainTile.TileType.PreventRemove || fgTile.Type == MainTile.TileType.PreventMatch) {
				return true;
			}
		}
		return false;
	}
	
	public bool IsPreventRemove(int x, int y)
	{
		return isPreventRemove(x, y);
	}
	
	protected bool isTileStatic(MainTile tile)
	{
		// A tile counts as static if its own object or the foreground object on the same cell is
		// static.
		if(tile.Object.IsStatic) {
			return true;
		}
		MainTile fgTile = GetFgTile(tile.X, tile.Y);
		if(fgTile != null && fgTile.Object.IsStatic) {
			return true;
		}
		return false;
	}
	
	protected MainObject getTileObject(MainTile tile)
	{
		// A mob may supply its own matchable object for the tile; without a mob or a matchable
		// object the tile's own object is used.
		if(tile.Object.Mob != null) {
			MainObject matchable = tile.Object.Mob.GetMatchableObject(tile);
			if(matchable != null) {
				return matchable;
			}
		}
		return tile.Object;
	}
	
	protected void addSelectedTile(MainTile tile)
	{
		// The new tile is highlighted and becomes selectedTile before it is appended, so
		// getConnectionColor below receives it as the new end of the chain.
		getTileObject(tile).SwitchStateMatchable(MatchableScript.AnimState.Selected, false);
		getTileObject(tile).Select(true);
		selectedTile = tile;
		
		selectedTilesList.Add(tile);
		// A chain this long may be called off with the cancel button.
		if (selectedTilesList.Count == MIN_CANCEL_BUTTON_TILES) {
			EventManager.Instance.QueueEvent(new WindowEvent("CancelMatch", "Show"));
		}

		// line to previous one
		if(selectedTilesList.Count > 1) {
			// Connectors always join the second-to-last tile to the new one, placed at the older
			// tile's centre with z 1000.
			MainTile lastTile = selectedTilesList[selectedTilesList.Count-2];
			
			HexTile lastHex = lastTile.Hex;
			HexTile thisHex = tile.Hex;
			
			GameObject connectionObj = (GameObject)GameObject.Instantiate(Resources.Load("Connection"));
			connectionObj.transform.parent = selectCont.transform;
			Vector2 lastPos = GetCenterPositionFromCoordinates(lastTile.X, lastTile.Y);
			connectionObj.transform.localPosition = new Vector3(lastPos.x, lastPos.y, 1000);
			
			Vector2 diff = GetCenterPositionFromCoordinates(tile.X, tile.Y)-lastPos;
			// The connector is turned toward the new tile; a centre difference of (1, 1) gives 45
			// degrees.
			float rotz = Mathf.Atan2 (diff.y, diff.x) * Mathf.Rad2Deg;
			connectionObj.transform.localRotation = Quaternion.Euler(0, 0, rotz);
			
			ConnectionScript connectionScr = connectionObj.GetComponent<ConnectionScript>();
			Color color = getConnectionColor(selectedTile, lastTile);
			connectionScr.Init(color);
			connectionsList.Add(connectionObj);
		}
		
		playCurrentConnectSound();
		
		updateEffectConnectSounds();
	}
	
	protected Color getColorByTileParam(int param)
	{
		// Params 1 to 6 each have a fixed colour; any other value, including 0, gives white.
		if(param == 1) {
			return new Color(234f/255f, 186f/255f, 20f/255f, 1.0f);
		}
		if(param == 2) {
			return new Color32(255, 106, 172, 255);
		}
		if(param == 3) {
			return new Color32(62, 152, 166, 255);
		}
		if(param == 4) {
			return new Color32(95, 121, 248, 255);
		}
		if(param == 5) {
			return new Color32(255, 89, 34, 255);
		}
		if(param == 6) {
			return new Color(255f/255f, 124f/255f, 18f/255f);
		}

		return new Color(1.0f, 1.0f, 1.0f);
	}
	
	protected int getTextIndexByTileParam(int param)
	{
		// Params 1 to 6 map to text indices 10 to 15, so param 3 gives 12; any other value gives
		// 0.
		if(param == 1) {
			return 10;
		}
		if(param == 2) {
			return 11;
		}
		if(param == 3) {
			return 12;
		}
		if(param == 4) {
			return 13;
		}
		if(param == 5) {
			return 14;
		}
		if(param == 6) {
			return 15;
		}
		
		return 0;
	}
	
	protected int getTileTextIndex(MainTile tile)
	{
		int param = 0;
		// Plain and ink matchables get a colour-specific text index. Anything else gets 0.
		if(tile.Object.Id == Constants.MAIN_TILE_OBJECT_MATCHABLE || tile.Object.Id == Constants.MAIN_TILE_OBJECT_MATCHABLE_INK) {
			param = tile.Param;
		}
		return getTextIndexByTileParam(param);
	}
	
	/// <summary>
	/// The last tile's param sets the colour unless it is the any-param, in which case the new
	/// tile's is used; if both are any-param, param 0 gives white.
	/// </summary>
	protected Color getConnectionColor(MainTile selectedTile, MainTile lastTile)
	{
		int param = 0;
		if(lastTile.Param != Constants.TILE_PARAM_MATCHABLE_ANY) {
			param = lastTile.Param;
		}
		else if(selectedTile.Param != Constants.TILE_PARAM_MATCHABLE_ANY) {
			param = selectedTile.Param;
		}
		return getColorByTileParam(param);
	}
	
	protected void updateEffectConnectSounds()
	{
		// The flag turns on only when the chain has at least MIN_MATCH_TILES tiles and some tile
		// carries an effect; once on, it turns off only when no tile in the chain carries one,
		// whatever the chain length.
		if(!effectConnectSoundActivated) {
			if(selectedTilesList.Count < MIN_MATCH_TILES) {
				return;
			}
			foreach(MainTile tile in selectedTilesList) {
				if(tile.Object.EffectType != MainObject.ObjectEffect.None) {
					effectConnectSoundActivated = true;
					return;
				}
			}
		}
		else {
			foreach(MainTile tile in selectedTilesList) {
				if(tile.Object.EffectType != MainObject.ObjectEffect.None) {
					return;
				}
			}
			effectConnectSoundActivated = false;
		}
	}
	
	/// <summary>
	/// Clearing the preview goes entirely through oncePerTurnClear(true).
	/// </summary>
	protected void clearMobTileInsideMatchFuture()
	{
		oncePerTurnClear(true);
	}
	
	protected void updateMobTileInsideMatchFuture(List<MainTile> localSelectedTilesList, bool forceShow)
	{
		List<MainTile> removedTilesList = new List<MainTile>();
		List<MainTile> hitTilesList = new List<MainTile>();
		List<MainTile> effectTilesList = new List<MainTile>();

		// Each cell of the remove board feeds the preview: param above 0 puts it in the removed
		// list, hitParam above 0 in the hit list, and effectHit above 0 in the effect list.
		for(int i = 0; i < width; ++i) {
			for(int j = 0; j < height; ++j) {
				TileRemoveInfo info = getRemoveTile(i, j);
				MainTile mTile = GetMainTile(info.pos.X, info.pos.Y);
				if(mTile != null) {
					if(info != null && info.param > 0) {
						removedTilesList.Add(mTile);
					}
					if(info != null && info.hitParam > 0) {
						// A hit cell is listed only when it isn't also being removed by the match,
						// meaning its param is 0 or its main tile can't be matched.
						if(info.param == 0 || !canTileBeMatched(mTile)) {
							hitTilesList.Add(mTile);
						}
					}
					if(info != null && info.effectHit > 0) {
						effectTilesList.Add(mTile);
					}
				}
			}
		}
		
		List<MainTile> previewSelection = new List<MainTile>(localSelectedTilesList);
		// A selection shorter than MIN_MATCH_TILES contributes nothing to the preview unless
		// forceShow is set.
		if(previewSelection.Count < MIN_MATCH_TILES && !forceShow) {
			previewSelection = new List<MainTile>();
		}
		
		List<MainTile> mergedList = new List<MainTile>();
		// The merged list holds the removed tiles plus each selected tile not already present, so
		// no tile is reported twice.
		mergedList.AddRange(removedTilesList);
		foreach(MainTile tile in previewSelection) {
			if(!mergedList.Contains(tile)) {
				mergedList.Add(tile);
			}
		}
		
		// The shared removedTilesListBase field is replaced by the preview selection before the
		// mob calls below read it.
		removedTilesListBase = previewSelection;
		
		foreach(MainTile tileLast in mergedList) {
			MainTile tl = tileLast;
			forAllMobs(delegate(MainObject mob) {
				if(mob.ContainsTile(tl.X, tl.Y)) {
					mob.Mob.TileInsideMatched(tl, previewSelection, removedTilesList, true);	
				}
			});
			// Neighbour mobs are told about a matched tile only when neither layer blocks removal
			// at that cell.
			if(!isPreventRemove(tl.X, tl.Y)) {
				foreach(MainObject mob in getMobsNeighborhood(tl)) {
					mob.Mob.NeighborMatched(tl, removedTilesListBase, removedTilesList, true);
				}
			}
		}

		foreach(MainTile tileLast in hitTilesList) {
			MainTile tl = tileLast;
			forAllMobs(delegate(MainObject mob) {
				if(mob.ContainsTile(tl.X, tl.Y)) {
					mob.Mob.TileInsideHit(tl.Hex, removedTilesListBase, removedTilesList, hitTilesList, true);	
				}
			});
		}
		
		foreach(MainTile tileLast in effectTilesList) {
			MainTile tl = tileLast;
			forAllMobs(delegate(MainObject mob) {
				if(mob.ContainsTile(tl.X, tl.Y)) {
					mob.Mob.TileInsideHitEffect(tl.Hex, removedTilesListBase, removedTilesList, effectTilesList, true);	
				}
			});
		}
		
		// Every mob gets a call on each update; a mob that covers none of the merged tiles gets
		// TileInsideMatched on its base tile with two empty lists.
		List<MainTile> tilesToCheckInside = mergedList;
		forAllMobs(delegate(MainObject mob) {
			bool found = false;
			foreach(MainTile tile in tilesToCheckInside) {
				if(mob.ContainsTile(tile.X, tile.Y)) {
					found = true;
					break;
				}
			}
			if(!found) {
				mob.Mob.TileInsideMatched(mob.BaseTile, new List<MainTile>(), new List<MainTile>(), true);
			}
		});
	}
	
	public bool AreTilesNeighbors(MainTile tile1, MainTile tile2)
	{
		// Neighbourhood is tested on the hex grid, so it follows hex adjacency rather than array
		// positions.
		return hexBoard.GetTile(tile1.X, tile1.Y, true).IsNeighbor(hexBoard.GetTile(tile2.X, tile2.Y, true)); 
	}
	
	public void AddBonus(int x, int y, int value)
	{
		// The bonus is added to the cell's remove info; coordinates off the board are ignored.
		TileRemoveInfo info = getRemoveTile(x, y);
		if(info != null) {
			info.addBonus += value;
		}
	}
	
	public void AddEffect(MainObject.ObjectEffect type)
	{
		// The effect is queued rather than applied immediately.
		addInitEffectDelayed(type);
	}
	
	public void AddEffectTile(int x, int y, MainObject.ObjectEffect type, int forceParam = -1)
	{
		// The new tile takes the colour shared by the most matchable neighbours; neighbours with
		// params 2, 2 and 5 give 2. On a tie the first pair met during enumeration wins, because a
		// later pair must have a strictly larger count. With no matchable neighbour the random id
		// stays.
		int newParam = GetRandomMatchableId();
		int maxAmount = 0;
		Dictionary<int, int> amounts = new Dictionary<int, int>();
		List<HexTile> neighbors = hexBoard.GetTile(x, y, true).GetNeighbors(null, true);
		foreach(HexTile tile in neighbors) {
			MainTile neighborTile = GetMainTile(tile.X, tile.Y);
			if(canTileBeMatched(neighborTile)) {
				if(!amounts.ContainsKey(neighborTile.Param)) {
					amounts[neighborTile.Param] = 0;
				}
				++amounts[neighborTile.Param];
			}
		}
		foreach(KeyValuePair<int, int> pair in amounts) {
			if(pair.Value > maxAmount) {
				maxAmount = pair.Value;
				newParam = pair.Key;
			}
		}

		// A forceParam of 0 or more overrides the neighbour choice; the cell is then replaced with
		// a plain matchable before the effect is applied.
		MainTile mTile = ReplaceMainTile(Constants.MAIN_TILE_OBJECT_MATCHABLE, forceParam >= 0 ? forceParam : newParam, 0, x, y, null, false, false, 0.0f, null);
		
		// Clone has its own initialiser; every other effect type goes through initEffectDo.
		if(type == MainObject.ObjectEffect.Clone) {
			initCloneEffect(mTile);
		}
		else {
			initEffectDo(mTile, type);
		}
	}
	
	protected void addInitEffectDelayed(MainObject.ObjectEffect type, EffectTriggerScript obj = null)
	{
		initEffectQueue.Add(new EffectQueue(type, obj));
	}
	
	protected void checkMatchText(int amount, float delay)
	{
		int textId = 0;
		int shakeLevel = 0;
		// Thresholds run from highest to lowest: fewer than 9 tiles shows nothing, 9 to 12 shows
		// text 1 without shake, and each band after that raises both values by one, up to text 6
		// and shake 5 at 30 or more; 18 tiles gives text 3 and shake 2.
		if(amount >= 30) {
			textId = 6;
			shakeLevel = 5;
		}
		else
		if(amount >= 25) {
			textId = 5;
			shakeLevel = 4;
		}
		else
		if(amount >= 20) {
			textId = 4;
			shakeLevel = 3;
		}
		else
		if(amount >= 17) {
			textId = 3;
			shakeLevel = 2;
		}
		else
		if(amount >= 13) {
			textId = 2;
			shakeLevel = 1;
		}
		else
		if(amount >= 9) {
			textId = 1;
		}
		
		if(textId > 0) {
			ThreadsafeTimer.Add(boardCont).Later(delay, delegate(object o) {
				EventManager.Instance.QueueEvent(new WindowEvent("MatchText", "Show", textId, 0, 0, 0));
			});
		}
		if(shakeLevel > 0) {
			// The shake begins at a quarter of the delay and lasts the rest of it; a delay of 2
			// starts it at 0.5 for 1.5, and shake level 2 picks power 0.010.
			float startTime = delay/4f;
			ThreadsafeTimer.Add(boardCont).Later(startTime, delegate(object o) {
				float[] powers = {0.005f, 0.010f, 0.015f, 0.020f, 0.025f, 0.030f};
				// shakeLevel runs 1..5 here, so shakeLevel-1 indexes 0..4 and the sixth power is never read.
				ObjectShake.AddShake(shakeCont, powers[shakeLevel-1], delay-startTime);
			});
		}
	}
}
