/*
 * Handles tile replacement on the main, background and foreground layers, mob movement queries,
 * conversion between hex coordinates and local positions, and the per-frame input and state loop.
 * Update branches on currentState. In SelectPowerup it moves the hex selection under the pointer.
 * In Play it builds the drag chain in selectedTilesList, and on release it hands the chain to
 * checkRemoveTiles. The shuffle states wait for checkShuffle and then go through onShuffleDone,
 * Animate, MobShuffle and PostShuffle. A help hand appears after the player has been idle in Play
 * for long enough.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class GameBoard : GameBoardBase, IEventListener {
	/// <summary>
	/// Progress the match goal again
	/// </summary>
	public void GoalProgress() {
		// The counter is clamped at progressMax, so calls made after the goal is reached leave it
		// at the maximum while still refreshing the UI.
		victoryConditions.progressCurrent++;
		if (victoryConditions.progressCurrent > victoryConditions.progressMax) {
			victoryConditions.progressCurrent = victoryConditions.progressMax;
		}
		updateUI(true);
	}

	/// <summary>
	/// Save params when a bubble is lost (in case a powerup is active - post shuffle)
	/// </summary>
	public void BubbleLost(int param1, int param2) {
		// Only records the flag and both parameters; nothing in this part reads them back.
		bubbleLost      = true;
		bubbleLostParam1 = param1;
		bubbleLostParam2 = param2;
	}

	/// <summary>
	/// Add an item to be generated
	/// </summary>
	public void AddGenerateItem(int type, Constants.GenerateItemsInfoItem item) {
		doAddGenerateItem(type, item);
	}

	/// <summary>
	/// Replaces a main tile with an item or an enemy.
	/// </summary>
	public MainTile ReplaceMainTile(int id, int param, int param2, int x, int y, MobBase parent = null, bool generatedItem = false, bool triggerEffect = true, float delay = 0f, GameObject existingObject = null) {
		// The old tile leaves the board at once, but its object only fades out after delay on the
		// boardCont timer. Lookups at (x, y) therefore see the new tile while the old visual is
		// still fading.
		var oldTile = GetMainTile(x, y);
		SetMainTile(x, y, null);
		if (oldTile != null) {
			ThreadsafeTimer.Add(boardCont).Later(delay, (o) => {
				oldTile.Object.FadeOut();
			});
		}

		// The new tile starts with an empty parameter list; id indexes the main tile table below
		// to pick single or composite initialization.
		var tileObject = new Constants.TileObject(id, param, param2, generatedItem, new List<Constants.TileObjectParam>());
		var objectInfo = Constants.getMAIN_TILE_OBJECTS()[id];
		MainTile newTile = null;
		if (objectInfo.objectType == Constants.TILE_OBJECT_TYPE_SINGLE) {
			newTile = initTileSingle(tileObject, objectInfo, x, y, mainTiles, mainTileCont, parent, existingObject);
		} else if (objectInfo.objectType == Constants.TILE_OBJECT_TYPE_COMPOSITE) {
			newTile = initTileComposite(tileObject, objectInfo, x, y, mainTiles, mainTileCont, parent);
		}

		// Mob behaviour is set up only after the tile is fully placed in mainTiles.
		if (newTile.Object.Mob != null) {
			newTile.Object.Mob.SetUp();
		}

		// With triggerEffect false the new object gets no fade-in and no change effect at (x, y).
		if (triggerEffect) {
			newTile.Object.FadeIn();
			TriggerTileChangeEffect(x, y);
		}

		return newTile;
	}

	/// <summary>
	/// Replaces a backgroundtile.
	/// </summary>
	public void ReplaceBgTile(int id, int param, int param2, int x, int y, MobBase parent = null, bool generatedItem = false) {
		var tileObject = new Constants.TileObject(id, param, param2, generatedItem, new List<Constants.TileObjectParam>());
		var objectInfo = Constants.getBACKGROUND_TILE_OBJECTS()[id];
		// Background tiles always take the single-tile path and always fade in and trigger the
		// change effect.
		var newTile    = initTileSingle(tileObject, objectInfo, x, y, bgTiles, bgTileCont, parent);
		if (newTile.Object.Mob != null) {
			newTile.Object.Mob.SetUp();
		}
		newTile.Object.FadeIn();
		TriggerTileChangeEffect(x, y);
	}

	/// <summary>
	/// Replaces a foregroundtile.
	/// </summary>
	public void ReplaceFgTile(int id, int param, int param2, int x, int y, MobBase parent = null, bool generatedItem = false) {
		var tileObject = new Constants.TileObject(id, param, param2, generatedItem, new List<Constants.TileObjectParam>());
		var objectInfo = Constants.getFOREGROUND_TILE_OBJECTS()[id];
		var newTile    = initTileSingle(tileObject, objectInfo, x, y, fgTiles, fgTileCont, parent);
		if (newTile.Object.Mob !=  null) {
			newTile.Object.Mob.SetUp();
		}
		newTile.Object.FadeIn();
		TriggerTileChangeEffect(x, y);

		// Placing a PreventRemove foreground freezes the main tile under it. Update also refuses
		// to start a chain on a hex whose foreground is PreventRemove.
		if (newTile.Type == MainTile.TileType.PreventRemove) {
			var preventedMainTile = GetMainTile(x, y);
			if (preventedMainTile != null) {
				preventedMainTile.Object.Freeze();
			}
		}
	}

	/// <summary>
	/// Gets the main tiles that can be replaced by sandcastles (starting from bottom)
	/// </summary>
	public List<MainTile> GetMainTilesCanBeReplaced() {
		List<MainTile> tiles = new List<MainTile>();
		// Tiles are visited bottom first, so the returned list keeps that order; empty cells are
		// skipped.
		foreach (var hex in hexBoard.GetTilesFromBottom()) {
			var tile = GetMainTile(hex.X, hex.Y);
			if (tile != null && CanMainTileBeReplaced(tile)) {
				tiles.Add(tile);
			}
		}

		return tiles;
	}

	/// <summary>
	/// Determines whether a tile can be replaced.
	/// </summary>
	public bool CanMainTileBeReplaced(MainTile tile) {
		return canTileBeRemoved(tile, false);
	}

	/// <summary>
	/// Determines whether a tile can be replaced.
	/// </summary>
	public bool CanMainTileBeReplacedAnemone(MainTile tile) {
		// Differs from CanMainTileBeReplaced only in counting an empty cell as replaceable.
		if (tile == null) {
			return true;
		}
		return canTileBeRemoved(tile, false);
	}

	/// <summary>
	/// Determines whether a fg tile can be replaced.
	/// </summary>
	public bool CanFgTileBeReplaced(MainTile tile) {
		if (tile == null) {
			return false;
		}

		//must not have any fg tile. fg = empty
		var mainTile = GetMainTile(tile.X, tile.Y);
		// A main tile that is missing or not Matchable, or a foreground that is anything but
		// Empty, gives false.
		if (mainTile != null && mainTile.Type == MainTile.TileType.Matchable && tile.Type == MainTile.TileType.Empty) {
			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Clears a background or foreground tile with type default
	/// </summary>
	private void clearBgFgTile(int x, int y, MainTile[] arr) {
		// Stores an Empty-typed placeholder tile instead of null, holding an Empty object marked
		// stable and not static. Checks such as CanFgTileBeReplaced then find a tile of type Empty
		// at the position.
		var tile = new MainTile(hexBoard);
		tile.SetPosition(x, y);
		tile.Type  = MainTile.TileType.Empty;
		var empty = new MainObject(MainObject.ObjectType.Empty, Constants.MAIN_TILE_OBJECT_EMPTY,  0, 0, false);
		empty.IsStatic = false;
		empty.IsStable = true;
		empty.InitSingle(tile);
		tile.Object = empty;
		set2dArrayMT(arr, x, y, tile);
	}

	/// <summary>
	/// Returns a list of objects on the board based on id (from bottom)
	/// </summary>
	public List<MainObject> GetMainObjectsById(int id, bool all = false) {
		// With all set the wider GetAllTilesFromBottom set is scanned; otherwise
		// GetTilesFromBottom. Both go bottom first.
		List<HexTile> tiles = all ? hexBoard.GetAllTilesFromBottom() : hexBoard.GetTilesFromBottom();
		List<MainObject> objs = new List<MainObject>();
		foreach (var hex in tiles) {
			List<MainTile> mainTiles = new List<MainTile>();
			mainTiles.Add(GetMainTile(hex.X, hex.Y));
			mainTiles.Add(GetBgTile(hex.X, hex.Y));
			mainTiles.Add(GetFgTile(hex.X, hex.Y));
			foreach (MainTile t in mainTiles) {
				if (t != null && t.Object.Id == id) {
					// An object that spans several hexes, or shows up on more than one layer, is
					// added only once.
					if (!objs.Contains(t.Object)) {
						objs.Add(t.Object);
					}
				}
			}
		}

		return objs;
	}

	/// <summary>
	/// Moves a mob tile
	/// </summary>
	public bool MobMoveDirect(MainObject mob, int x, int y) {
		return moveMobDirect(mob, x, y);
	}

	/// <summary>
	/// Moves a mob tile
	/// </summary>
	public List<MainTile> MobMove(MainObject mob, HexTile.Direction dir, int distance = 1) {
		// The single direction is repeated distance times. For example, dir with distance 3 gives
		// [dir, dir, dir]; a distance of 0 or less passes an empty list to moveMob.
		List<HexTile.Direction> dirs = new List<HexTile.Direction>();
		for (int i = 0; i < distance; ++i) {
			dirs.Add(dir);
		}

		return moveMob(mob, dirs);
	}

	/// <summary>
	/// Moves a mob tile
	/// </summary>
	public List<MainTile> MobMove(MainObject mob, List<HexTile.Direction> dirs) {
		return moveMob(mob, dirs);
	}

	/// <summary>
	/// Moves a mob in a random direction
	/// </summary>
	public List<MainTile> MobMoveRandom(MainObject mob) {
		// Only directions with a reach of at least one are candidates. The move is always a single
		// step, and a mob with no free direction gets an empty list without moving.
		var dirs = CanMobMove(mob);
		if (dirs.Count <= 0) {
			return new List<MainTile>();
		}

		var dir = Utils.GetRandomItem<KeyValuePair<HexTile.Direction, int>>(dirs);
		return moveMob(mob, new List<HexTile.Direction>() { dir.Key });
	}

	/// <summary>
	/// Determines whether a mob can move towards target
	/// </summary>
	public List<KeyValuePair<HexTile.Direction, int>> CanMobMove(MainObject mob) {
		var list = new List<KeyValuePair<HexTile.Direction, int>>();
		foreach (var dir in HexTile.DIRECTIONS) {
			int dist = CanMobMove(mob, dir);
			if (dist > 0) {
				list.Add(new KeyValuePair<HexTile.Direction, int>(dir, dist));
			}
		}

		return list;
	}

	/// <summary>
	/// Checks if mob is on edge of board or on empty tiles
	/// </summary>
	public bool IsBoardEdge(MainObject mob, HexTile.Direction dir) {
		// Every occupied hex is checked. A missing neighbour, or a neighbour whose main tile is
		// null or holds an Empty object, counts as an edge.
		foreach (MainTile t in mob.OccupiedTiles) {
			var hexTile = hexBoard.GetTile(t.X, t.Y, true);
			var nextHex = hexTile.GetNeighbor(dir, true);
			if (nextHex == null) {
				return true;
			}
			//no movement to empty tiles
			var tile = GetMainTile(nextHex.X, nextHex.Y);
			if (tile == null || tile.Object.Type == MainObject.ObjectType.Empty) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Determines whether a mob can move towards target
	/// </summary>
	public int CanMobMove(MainObject mob, HexTile.Direction dir, bool matchablesOnly = true) {
		// For each occupied hex, counts how many consecutive tiles in dir are enterable, stopping
		// at the first blocked one, and keeps the minimum over all hexes. For example, a two-hex
		// mob with clear runs of 3 and 1 gets 1. A mob with no occupied tiles returns
		// int.MaxValue.
		int dist = int.MaxValue;
		foreach (MainTile t in mob.OccupiedTiles) {
			int d = 0; //temp dist
			foreach (var hex in hexBoard.GetTile(t.X, t.Y, true).GetTilesInDirection(dir)) {
				if (canMoveToTile(GetMainTile(hex.X, hex.Y), mob, matchablesOnly)) {
					d++;
				} else {
					break;
				}
			}
			dist = Mathf.Min(dist, d);
		}

		return dist;
	}

	/// <summary>
	/// Determines whether a mob can move towards target
	/// </summary>
	public bool CanMobMove(MainObject mob, List<HexTile.Direction> dirs, bool matchablesOnly = true) {
		// After following every direction in dirs, each occupied hex must land on an existing hex
		// that canMoveToTile accepts. A single failure rejects the whole move.
		foreach (MainTile t in mob.OccupiedTiles) {
			var tile = hexBoard.GetTile(t.X, t.Y, true).GetTileInDirections(dirs);
			if (tile == null) {
				return false;
			}
			var mainTile = GetMainTile(tile.X, tile.Y);
			if (!canMoveToTile(mainTile, mob, matchablesOnly)) {
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// A target is enterable if it is null or already holds this mob, so a composite's own hexes
	/// never block it. Without matchablesOnly, any non-static tile is enterable. With
	/// matchablesOnly, only a Matchable or MatchableSpecial tile holding a Single object is
	/// enterable.
	/// </summary>
	protected bool canMoveToTile(MainTile nextTile, MainObject mob, bool matchablesOnly) {
		return (nextTile == null || nextTile.Object == mob || (!matchablesOnly && !isTileStatic(nextTile) || (matchablesOnly && (nextTile.Type == MainTile.TileType.Matchable || nextTile.Type == MainTile.TileType.MatchableSpecial) && nextTile.Object.Type == MainObject.ObjectType.Single)));
	}

	/// <summary>
	/// Gets the world mid position of a main tile
	/// </summary>
	public Vector2 GetObjectCenter(MainObject tile) {
		// A composite's centre is the average of its occupied hex centres. For example, two hexes
		// centred at (1, -1) and (3, -1) give (2, -1). A single object uses its base tile.
		if (tile.Type == MainObject.ObjectType.Composite) {
			var mid = Vector2.zero;
			foreach (var tt in tile.OccupiedTiles) {
				mid += GetCenterPositionFromCoordinates(tt.X, tt.Y);
			}
			mid /= tile.OccupiedTiles.Count;
			return mid;
		} else {
			return GetCenterPositionFromCoordinates(tile.BaseTile.X, tile.BaseTile.Y);
		}
	}

	/// <summary>
	/// Gets the local mid position from x, y coordinates
	/// </summary>
	public Vector2 GetCenterPositionFromCoordinates(int x, int y) {
		// Odd columns sit half a row lower than even ones, and rows grow downward as negative y.
		// For example, x=1, y=2 gives (HEX_X_OFFSET + HEX_X_DIFF, -3 * HEX_Y_DIFF), and x=0, y=0
		// gives (HEX_X_OFFSET, -0.5 * HEX_Y_DIFF).
		return new Vector2(HEX_X_OFFSET + HEX_X_DIFF * x, (x % 2 == 0 ? -0.5f : -1.0f) * HEX_Y_DIFF - y * HEX_Y_DIFF);
	}

	/// <summary>
	/// Gets the local mid position from x, y coordinates fractions. 0.0... 0.9...
	/// </summary>
	public Vector2 GetCenterPositionFromCoordinatesFraction(float x, float y) {
		// x % 2 on a float is zero only for whole even x, so every fractional x takes the -1.0 row
		// offset.
		return new Vector2(HEX_X_OFFSET + HEX_X_DIFF * x, (x%2 == 0 ? -0.5f : -1.0f) * HEX_Y_DIFF - y * HEX_Y_DIFF);
	}

	/// <summary>
	/// Gets the world mid position of a local board position
	/// </summary>
	protected Vector3 getWorldPosition(Vector3 pos) {
		// Only the container's position is added to the local point.
		return mainTileCont.transform.position + pos;
	}

	/// <summary>
	/// Finds and returns the local board coordinates of a position
	/// </summary>
	protected Point getCoordinatesFromPosition(Vector2 pos) {
		// there's actually no accurate way to check if the point is inside a hexagon we must check multiple points
		float d = HEX_X_OFFSET * HEX_X_OFFSET;
		// The column and row guesses come from dividing by the hex spacing, using |y| because rows
		// run downward. A 5x5 window of centres around the guess is then scanned, column by
		// column. The first centre within HEX_X_OFFSET wins, not the nearest one. If that first
		// hit lies outside width and height, the result is null and scanning stops.
		int   fX = Mathf.FloorToInt(pos.x / HEX_X_DIFF);
		int   fY = Mathf.FloorToInt(Mathf.Abs(pos.y) / HEX_Y_DIFF);

		for (int x = fX - 2; x <= fX + 2; x++) {
			for (int y = fY - 2; y <= fY + 2; y++) {
				Vector3 m = (Vector3) GetCenterPositionFromCoordinates(x, y);
				float dX = pos.x - m.x;
				float dY = pos.y - m.y;

				// Squared distance is compared with the squared radius d, so no square root is
				// needed.
				if (dX * dX + dY * dY < d) {
					if (x < 0 || y < 0 || x >= width || y >= height) {
						return null;
					}

					return new Point(x, y);
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Finds the distance from a tile's middle based on a world position
	/// </summary>
	protected float GetTileDistanceFromMidFromMouseCoords(Vector2 pos) {
		Point p = getCoordinatesFromPosition(pos);
		if (p == null) {
			// The huge value ensures off-board positions never pass distance thresholds such as
			// the 0.7 used for backtracking in Update.
			return 1e10f;
		}

		var mid = GetCenterPositionFromCoordinates(p.x, p.y);
		// Normalized by HEX_X_OFFSET, so 0 means the centre and 1 the edge of the radius accepted
		// by getCoordinatesFromPosition.
		return Vector2.Distance(mid, pos) / HEX_X_OFFSET;
	}

	/// <summary>
	/// Gets the tile from local coordinates
	/// </summary>
	protected MainTile GetTileFromLocalCoords(Vector2 pos) {
		Point p = getCoordinatesFromPosition(pos);
		if (p == null) {
			return null;
		}

		// Coordinates inside the width and height rectangle still return null when hexBoard has no
		// tile there.
		if (hexBoard.GetTile(p.x, p.y, true) == null) {
			return null;
		}

		return GetMainTile(p.x, p.y);
	}

	/// <summary>
	/// Gets the hex tile from local coordinates
	/// </summary>
	protected HexTile GetHexTileFromLocalCoords(Vector2 pos) {
		Point p = getCoordinatesFromPosition(pos);
		if (p == null) {
			return null; //not inside any hex tile
		}
		return hexBoard.GetTile(p.x, p.y, true);
	}

	/// <summary>
	/// Init a new hex selection and select a powerup
	/// </summary>
	protected void initHexSelection(int x, int y) {
		// Entering SelectPowerup makes Update steer this selection with the pointer. The prefab is
		// loaded from Resources and placed under effectsCont before it is first positioned.
		currentState = GameState.SelectPowerup;
		var obj = Instantiate(Resources.Load("HexSelection")) as GameObject;
		obj.transform.parent = effectsCont.transform;
		hexSelection = obj.GetComponent<HexSelectionScript>();
		positionHexSelection(x, y);
		hexSelection.Show(true);
	}

	/// <summary>
	/// Remove the hex selection
	/// </summary>
	protected void removeHexSelection(bool anim, bool clearMatchFuture) {
		// Does nothing when no selection exists. Otherwise the selection is hidden, the effect
		// highlights and triggers are cleared, and mob match previews are cleared only when
		// clearMatchFuture is set.
		if (hexSelection != null) {
			hexSelection.Hide(anim);
			hexSelection = null;
			clearEffectHighlights(false);
			clearEffectTriggers();
			if (clearMatchFuture) {
				clearMobTileInsideMatchFuture();
			}
		}
	}

	/// <summary>
	/// Position the hex selection indicator
	/// </summary>
	protected void positionHexSelection(int x, int y) {
		Vector2 pos = GetCenterPositionFromCoordinates(x, y);
		hexSelection.transform.localPosition = new Vector3(pos.x, pos.y, 0.0f);
		hexSelection.SetPosition(x, y);
		// The preview highlight uses the current powerupId field, and each move plays the first
		// connect sound.
		updateHexSelectionEffectHighlight(x, y, powerupId);
		AudioMgr.Instance.PlaySound("connect1");
	}

	/// <summary>
	/// Update the hex selection indicator effect highlight
	/// </summary>
	protected void updateHexSelectionEffectHighlight(int x, int y, int powerupId) {
		// Ids not listed keep ObjectEffect.None. The bomb and potion booster both preview as Bomb,
		// and both variants of cross and triple rocket share one effect.
		MainObject.ObjectEffect effect = MainObject.ObjectEffect.None;
		if (powerupId == Constants.POWERUP_BOMB) {
			effect = MainObject.ObjectEffect.Bomb;
		} else if (powerupId == Constants.POWERUP_CROSS || powerupId == Constants.POWERUP_CROSS_PLACE) {
			effect = MainObject.ObjectEffect.Cross;
		} else if (powerupId == Constants.POWERUP_FISHHOOKS) {
			effect = MainObject.ObjectEffect.Lightning;
		} else if (powerupId == Constants.POWERUP_POTION_BOOSTER) {
			effect = MainObject.ObjectEffect.Bomb;
		} else if (powerupId == Constants.POWERUP_TRIPLE_ROCKET || powerupId == Constants.POWERUP_TRIPLE_ROCKET_PLACE) {
			effect = MainObject.ObjectEffect.TripleLineTop;
		} else if (powerupId == Constants.POWERUP_TRIDENT) {
			effect = MainObject.ObjectEffect.Trident;
		}

		// The selection list is emptied before and after the preview, so highlighting the powerup
		// area leaves no tiles in the real match chain.
		selectedTilesList = new List<MainTile>();
		updateEffectHighlight(selectedTilesList, true, new CustomEffect(effect, x, y));
		selectedTilesList = new List<MainTile>();
	}

	/// <summary>
	/// Determines whether tutorial tile is enabled
	/// </summary>
	protected bool isTutorialTileEnabled(MainTile tile) {
		// Outside a tutorial, or after its scripted turns, every tile is allowed. A turn without
		// matchHexes allows any non-null tile. Otherwise the tile must be the next expected hex
		// from either end of the path. For example, with path A, B, C and nothing selected, A or C
		// is accepted; with one tile selected, only B is. Once the chain is as long as the path,
		// everything is refused.
		if (tutorial == null) {
			return true;
		}

		if (turnIndex >= tutorial.turns.Count) {
			return true;
		}

		if (tile == null) {
			return false;
		}

		var turn = tutorial.turns[turnIndex];
		if (turn.matchHexes.Count <= 0) {
			return true;
		}

		if (selectedTilesList.Count >= turn.matchHexes.Count) {
			return false;
		}

		var hex = turn.matchHexes[selectedTilesList.Count];
		if (tile.X == hex.x && tile.Y == hex.y) {
			return true;
		}
		hex = turn.matchHexes[turn.matchHexes.Count - selectedTilesList.Count - 1];
		if (tile.X == hex.x && tile.Y == hex.y) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Plays the connect sound based on combo length
	/// </summary>
	private void playCurrentConnectSound() {
		// The chain length is clamped to 1..12. For example, 15 tiles play connect12 and an empty
		// chain plays connect1.
		var index = (selectedTilesList.Count);
		index = Mathf.Max(index, 1);
		index = Mathf.Min(index, 12);
		AudioMgr.Instance.PlaySound("connect" + index);
	}

	/// <summary>
	/// The update loop handling input and board states.
	/// </summary>
	public new void Update() {
		// Play time stops counting once the game has ended, but every state still runs below.
		if (!hasEnded) {
			timeElapsed += Time.deltaTime;
		}

		// Pool preinitialization runs only while the board is in the Play state.
		ObjectPool.Instance.PreinitEnabled = currentState == GameState.Play;
		if (currentState == GameState.Init) {
			return;
		} else if (currentState == GameState.Done) {
			return;
		} else if (currentState == GameState.SelectPowerup) {
			// The first touch wins over the mouse. The mouse counts only while the left button is
			// held; with neither, no selection change happens.
			var touchPower = false;
			Vector2 mousepos = Vector2.zero;
			if (Input.touches.Length > 0) {
				mousepos   = Input.touches[0].position;
				touchPower = true;
			} else if (Input.GetMouseButton(0)) {
				mousepos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
				touchPower = true;
			}

			var worldPos = cam.ScreenToWorldPoint(new Vector3(mousepos.x, mousepos.y, cam.nearClipPlane));
			Vector2 localPos = new Vector2(worldPos.x - mainTileCont.transform.position.x, worldPos.y - mainTileCont.transform.position.y);
			if (touchPower) {
				var hexTile = GetHexTileFromLocalCoords(localPos);
				if (hexTile != null) {
					// Reacts only when the pointer enters a different hex, so the sound and
					// highlight are not replayed every frame.
					if (hexSelection.x != hexTile.X || hexSelection.y != hexTile.Y) {
						var tile = GetMainTile(hexTile.X, hexTile.Y);
						bool eligible = false;
						
						// Which tiles can be targeted depends on the powerup: fishhooks use their
						// own eligibility rule, the trident needs a single object, and the rest
						// also accept empty tiles.
						if (powerupId == Constants.POWERUP_FISHHOOKS) {
							eligible = initPowerupTileEligible(tile);
						} else if (powerupId == Constants.POWERUP_TRIDENT) {
							eligible = initSingle(tile);
						} else {
							eligible = initSingleOrEmpty(tile);
						}
						
						if (eligible) {
							bool canDo = true;
							// During a scripted tutorial turn with more than one effect hex, only
							// the second effect hex may be selected.
							if (tutorial != null && turnIndex < tutorial.turns.Count) {
								if (tutorial.turns[turnIndex].effectHexes.Count > 1) {
									var tutorialHex = Point.From2(tutorial.turns[turnIndex].effectHexes[1]);
									if (hexTile.X != tutorialHex.x || hexTile.Y != tutorialHex.y) {
										canDo = false;
									}
								}
							}

							if (canDo) {
								positionHexSelection(hexTile.X, hexTile.Y);

								//check tutorial
								if (tutorial != null && tutorial.script != null) {
									tutorial.script.OnPowerupSelectionChanged(hexTile.X, hexTile.Y);
								}
							}
						}
					}
				}
			}
		} else if (currentState == GameState.Play) {
			// While any horizontal window is open, input is ignored and the help timer does not
			// advance.
			if (GUIWindowHorizontal.WINDOWS_OPEN > 0) {
				return;
			}

			helpActionTime += Time.deltaTime;

			MainTile pointerTile = null;
			var touchPower = false;
			Vector2 mousepos = Vector2.zero;
			bool inputStart = false;
			// inputStart is true only on the frame the touch or click begins, which limits the
			// touch sound to once per press. A virtual pointer supplies a position without
			// counting as pressed.
			if (Input.touches.Length > 0) {
				mousepos = Input.touches[0].position;
				touchPower = true;
				if (Input.touches[0].phase == TouchPhase.Began) {
					inputStart = true;
				}
			} else if (Input.GetMouseButton(0)) {
				mousepos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
				touchPower = true;
				if (Input.GetMouseButtonDown(0)) {
					inputStart = true;
				}
			} else if (pointerIsDownVirtual) {
				mousepos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			}

			// Any real press resets the idle timer and removes a visible help hand.
			if (touchPower) {
				removeHelpAction();
			}

			// A blocked press keeps selection disabled until the input is released.
			if (cannotSelect && !touchPower) {
				cannotSelect = false;
			}

			if (cannotSelect || tutorialButton) {
				return;
			}

			var worldPos = Vector3.zero;
			Vector2 localPos = Vector2.zero;
			// The screen position is converted only while some pointer is active; otherwise
			// localPos stays zero.
			if (pointerIsDown || touchPower || pointerIsDownVirtual) {
				worldPos = cam.ScreenToWorldPoint(new Vector3(mousepos.x, mousepos.y, cam.nearClipPlane));
				localPos = new Vector2(worldPos.x - mainTileCont.transform.position.x, worldPos.y - mainTileCont.transform.position.y);
			}

			// Starting a chain: the pressed tile is looked up, and on the first frame the touch
			// sound comes from a non-empty foreground object, or else from the main object.
			if (!pointerIsDown && touchPower) {
				pointerTile = GetTileFromLocalCoords(localPos);

				if (touchPower && pointerTile != null && inputStart) {
					var fgTile = GetFgTile(pointerTile.X, pointerTile.Y);
					if (fgTile != null && fgTile.Object != null && fgTile.Type != MainTile.TileType.Empty) {
						fgTile.Object.PlayTouchSound();
					} else if (pointerTile.Object != null) {
						pointerTile.Object.PlayTouchSound();
					}
				}

				//check if mouse down on matchable tile
				if (pointerTile != null && !canTileBeMatched(pointerTile)) {
					// Tiles that cannot be matched cannot start a chain.
					pointerTile = null;
				}

				if (pointerTile != null) {
					var fgTile = GetFgTile(pointerTile.X, pointerTile.Y);
					if (fgTile.Type == MainTile.TileType.PreventRemove) {
						pointerTile = null;
						cannotSelect = true; //will reset on input end
					}
				}

				// The connect sound flag is reset at each new press attempt.
				effectConnectSoundActivated = false;
				if (pointerTile != null && isTutorialTileEnabled(pointerTile)) {
					lastPointerPosition = localPos;
					addSelectedTile(pointerTile);
					updateEffectHighlight(selectedTilesList, false);
					// Setting pointerIsDown sends the following frames to the drag branch, and any
					// tutorial hand is removed once a valid first tile is picked.
					pointerIsDown = true;

					if (tutorialHand != null) {
						tutorialHand.Remove(false);
					}
				}
			} else if (pointerIsDown) {
				if (touchPower) {
					pointerTile = GetTileFromLocalCoords(localPos);
					
					// The chain grows only by an unselected, matchable, tutorial-allowed neighbour
					// of selectedTile that matches selectedTile.
					if (pointerTile != null && canTileBeMatched(pointerTile) && AreTilesNeighbors(selectedTile, pointerTile) && isTutorialTileEnabled(pointerTile) && !selectedTilesList.Contains(pointerTile) && doMatchTilesMatch(selectedTile, pointerTile)) {
						lastPointerPosition = localPos;
						addSelectedTile(pointerTile);
						updateSelectedEffects();
						updateEffectTriggers();
						updateEffectHighlight(selectedTilesList, false);
					} else if (pointerTile != null && selectedTilesList.Count > 1 && selectedTilesList[selectedTilesList.Count - 2] == pointerTile && GetTileDistanceFromMidFromMouseCoords(localPos) < 0.7f) {
						MainTile last = selectedTilesList[selectedTilesList.Count - 1];
						getTileObject(last).SwitchStateMatchable(MatchableScript.AnimState.Default, false);
						getTileObject(last).Deselect();
						selectedTilesList.RemoveAt(selectedTilesList.Count - 1);
						// The cancel button is hidden when the chain drops just below
						// MIN_CANCEL_BUTTON_TILES.
						if (selectedTilesList.Count == MIN_CANCEL_BUTTON_TILES - 1) {
							EventManager.Instance.QueueEvent(new WindowEvent("CancelMatch", "Hide"));
						}

						if (connectionsList.Count > 0) {
							GameObject conn = connectionsList[connectionsList.Count - 1];
							connectionsList.RemoveAt(connectionsList.Count - 1);
							Destroy(conn);
						}

						last.Object.ReturnEffect();

						if (last.Object.Mob != null) {
							last.Object.Mob.TileInsideMatched(last, new List<MainTile>(), new List<MainTile>(), true);
						}

						selectedTile = pointerTile;
						lastPointerPosition = localPos;
						updateSelectedEffects();
						updateEffectTriggers();
						updateEffectHighlight(selectedTilesList, false);
						updateEffectConnectSounds();
						playCurrentConnectSound();
					} else {
						//the user may move the finger too fast so check the tiles in between
						if (pointerTile == null || pointerTile != selectedTile) {
							var dragStep = localPos - lastPointerPosition;
							float stepLength = HEX_X_OFFSET * 0.33f;
							int count = Mathf.FloorToInt(dragStep.magnitude / stepLength);

							dragStep.Normalize();
							for (int i = 0; i < count; ++i) {
								var probePos = lastPointerPosition + dragStep * stepLength * i;
								pointerTile = GetTileFromLocalCoords(probePos);
								if (pointerTile != null && canTileBeMatched(pointerTile) && AreTilesNeighbors(selectedTile, pointerTile) && isTutorialTileEnabled(pointerTile) && !selectedTilesList.Contains(pointerTile) && doMatchTilesMatch(selectedTile, pointerTile)) {
									addSelectedTile(pointerTile);
									updateSelectedEffects();
									updateEffectTriggers();
									updateEffectHighlight(selectedTilesList, false);
								}
							}
						}
					}
				} else {
					// The pointer was released while a chain existed, so the chain is passed on
					// for removal.
					checkRemoveTiles(false);
				}
			}

			// While idle, the first hint waits HELP_ACTION_TIMEOUT_FIRST. After a hand is shown,
			// isFirst is false and later hints repeat every HELP_ACTION_TIMEOUT. Any press sets
			// isFirst back to true.
			if (helpActionTime >= (isFirst ? HELP_ACTION_TIMEOUT_FIRST : HELP_ACTION_TIMEOUT)) {
				initHelpAction();
			}
		} else if (currentState == GameState.Animate) {
			// Animate waits for its timer and for all priority animations before switching to
			// nextState.
			timeLeft -= Time.deltaTime;
			if (timeLeft < 0 && waitingAnimationsPriority <= 0) {
				currentState = nextState;
			}
		} else if (currentState == GameState.Shuffle) {
			// Shuffle ends a regular turn. ShuffleSimple also waits for all animations and ends a
			// powerup turn. MobShuffle skips the mob hooks and goes straight to PostShuffle.
			shuffleSounds = true;
			if (checkShuffle()) {
				onShuffleDone(true);
			}
		} else if (currentState == GameState.ShuffleSimple) {
			shuffleSounds = true;
			if (checkShuffle() && waitingAnimations <= 0 && waitingAnimationsPriority <= 0) {
				onShuffleDone(false);
			}
		} else if (currentState == GameState.MobShuffle) {
			shuffleSounds = false;
			if (checkShuffle()) {
				currentState = GameState.PostShuffle;
				postShuffleStarting = true;
			}
		} else if (currentState == GameState.PostShuffle) {
			// the order is important
			if (waitingAnimations <= 0 && waitingAnimationsPriority <= 0) {
				removeHelpAction();
				helpTiles = null;

				if (shuffleCallback != null) {
					var tempCallback = shuffleCallback;
					shuffleCallback = null;
					tempCallback();
				}

				if (!hasEnded) {
					postShuffle();
				}
			} else {
				// While waiting for animations, highlights are cleared only once, on the first
				// frame.
				if (postShuffleStarting) {
					postShuffleStarting = false;
					clearEffectHighlights(false);
				}
			}
		} else if (currentState == GameState.Callback) {
			// The callback is detached before it runs; this branch never leaves the Callback state
			// itself.
			if (stateCallback != null) {
				var tempCallback = stateCallback;
				stateCallback = null;
				tempCallback();
			}
		}
	}

	/// <summary>
	/// Removes the help action
	/// </summary>
	protected void removeHelpAction() {
		// The timer reset also restarts the hint interval when initHelpAction calls this.
		helpActionTime = 0;
		if (helpHand != null) {
			helpHand.Remove(true);
			helpHand = null;
		}
		isFirst = true;
	}

	/// <summary>
	/// Gets a random group of 3 matchable tiles
	/// </summary>
	protected List<HexTile> getRandomMatchableGroup3() {
		// Every matchable, removable tile contributes its group when getMatchedGroup3 returns
		// exactly MIN_MATCH_TILES hexes. One group is picked at random, or null if there are none.
		var groups = new List<List<HexTile>>();
		foreach (HexTile hex in hexBoard.GetTilesFromBottom()) {
			var tile = GetMainTile(hex.X, hex.Y);
			if (canTileBeMatched(tile) && canTileBeRemoved(tile, false)) {
				var matched = getMatchedGroup3(tile);
				if (matched.Count == MIN_MATCH_TILES) {
					groups.Add(matched);
				}
			}
		}		

		if (groups.Count > 0) {
			return Utils.GetRandomItem<List<HexTile>>(groups);
		} else {
			return null;
		}
	}

	/// <summary>
	/// Determines whether there is a matched group 3 or more
	/// </summary>
	public bool HasMatchedGroup3OrMore(MainTile originalTile) {
		if (originalTile == null) {
			return false;
		}
		// A breadth-first flood over neighbours matching originalTile, with the start counted in
		// visited. For example, a start, its one matching neighbour and that neighbour's matching
		// neighbour give 3, so the result is true.
		var visited = new Dictionary<HexTile, bool>();
		var toVisit = new List<HexTile>() { originalTile.Hex };
		while (toVisit.Count > 0) {
			var hex = toVisit[0];
			toVisit.RemoveAt(0);
			visited[hex] = true;
			foreach (HexTile hexN in hex.GetNeighbors()) {
				var neighbor = GetMainTile(hexN.X, hexN.Y);
				if (!visited.ContainsKey(hexN) && canTileBeMatched(neighbor) && doMatchTilesMatch(neighbor, originalTile)) {
					toVisit.Add(hexN);
					visited[hexN] = true;
				}
			}
		}
		return visited.Count >= 3;
	}

	/// <summary>
	/// Gets the matched group 3.
	/// </summary>
	protected List<HexTile> getMatchedGroup3(MainTile originalTile) {
		var matched = new List<HexTile>();
		
		// Only direct neighbours are considered. Extras are dropped at random down to two, and the
		// original is placed in the middle so the three hexes form a drawable path. With fewer
		// than two matches, 0 or 1 hexes come back without the original.
		foreach (var neighbor in originalTile.Hex.GetNeighbors()) {
			var tile = GetMainTile(neighbor.X, neighbor.Y);			
			if (canTileBeMatched(tile) && doMatchTilesMatch(tile, originalTile)) {
				matched.Add(neighbor);
			}
		}

		while (matched.Count > 2) {
			Utils.GetRandomItemAndRemove<HexTile>(matched);
		}

		if (matched.Count == 2) {
			matched.Insert(1, originalTile.Hex);
		}
		
		return matched;
	}

	/// <summary>
	/// Inits the help action. Show a hand above the matchable tiles
	/// </summary>
	protected void initHelpAction() {
		// The group is cached in helpTiles, so repeated hints point at the same tiles until
		// PostShuffle clears it. No hand is shown while a tutorial hand exists.
		removeHelpAction();
		isFirst = false;

		if (helpTiles == null) {
			helpTiles = getRandomMatchableGroup3();
		}

		if (helpTiles != null && helpTiles.Count >= 3 && tutorialHand == null && tutorialHandCustom == null) {
			var hand = Instantiate(Resources.Load("TutorialBoardHand")) as GameObject;
			hand.transform.parent = tutorialHighlightCont.transform;
			var script = hand.GetComponent<TutorialBoardHand>();
			var positions = new List<Vector3>();
			foreach (HexTile hex in helpTiles) {
				var mid = GetCenterPositionFromCoordinates(hex.X, hex.Y);
				var pos = new Vector3(mid.x, mid.y, -1000); //set hand z to -1000
				// The point is converted from board-local to world space, then z is overridden so
				// the hand sits 1000 in front of the highlight container.
				pos = mainTileCont.transform.TransformPoint(pos); //local to world
				pos.z = tutorialHighlightCont.transform.position.z - 1000;
				positions.Add(pos);
			}
			script.Init(positions);
			script.Show(false);
			helpHand = script;
		}
	}

	/// <summary>
	/// Callback after shuffle has ended
	/// </summary>
	protected void onShuffleDone(bool regularTurn) {
		//check mobs
		float animTime = 0.0f;
		// Mob turn hooks run only while the game continues. animTime is the longest duration any
		// mob reports.
		if (!hasEnded) {
			if (regularTurn) {
				forAllMobs(obj => animTime = Mathf.Max(animTime, obj.Mob.TurnEnded()));
			} else {
				forAllMobs(obj => animTime = Mathf.Max(animTime, obj.Mob.TurnEndedPowerup()));
			}
		}

		// If mobs animate, the board waits animTime in Animate, then enters MobShuffle with a new
		// shuffle already started. Otherwise it goes straight to PostShuffle.
		if (animTime > 0) {
			currentState = GameState.Animate;
			nextState    = GameState.MobShuffle;
			timeLeft     = animTime;
			initShuffle(false);
		} else {
			currentState        = GameState.PostShuffle;
			postShuffleStarting = true;
		}
	}
}
