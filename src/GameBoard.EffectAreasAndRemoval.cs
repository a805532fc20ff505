using System;
using System.Collections.Generic;
using UnityEngine;

public partial class GameBoard : GameBoardBase, IEventListener
{
	#region Effects

	/// <summary>
	/// Records, on the cell's TileRemoveInfo, the earliest removal wave that reaches it. effectHit
	/// is set for any cell on the board, hitParam only where a main tile exists, and param only
	/// where that tile can be matched. Each field keeps the smallest nonzero wave, where zero means
	/// not reached yet. removeTiles later turns these wave numbers into animation delays. A null
	/// hex is ignored, so callers can pass off-board lookups directly.
	/// </summary>
	protected void addTileIfExists(MainObject.ObjectEffect parentEffect, List<HexTile> list, HexTile hex, int writeIntTiles, TileRemoveInfo parentTile, bool triggerEffects, bool isLightning = false)
	{
		if (hex == null)
		{
			return;
		}

		MainTile mainTile = GetMainTile(hex.X, hex.Y);
		TileRemoveInfo thisTile = getRemoveTile(hex.X, hex.Y);
		// Example: effectHit 3 with a new wave 2 becomes 2; with a new wave 5 it stays 3.
		if ((thisTile.effectHit == 0) || (thisTile.effectHit > writeIntTiles))
		{
			thisTile.effectHit = writeIntTiles;
		}

		// Empty cells stop here but keep their effectHit, so mobs covering them still get
		// TileInsideHitEffect in removeTiles.
		if (mainTile == null)
		{
			return;
		}

		if ((thisTile.hitParam == 0) || (thisTile.hitParam > writeIntTiles))
		{
			thisTile.hitParam = writeIntTiles;
		}

		if (canTileBeMatched(mainTile))
		{
			thisTile = getRemoveTile(hex.X, hex.Y);
			// Only a strictly earlier wave takes over. On a tie the first caller keeps parent,
			// parentEffect and score, so the order of calls in getSortedEffectTiles decides ties.
			if ((thisTile.param == 0) || (thisTile.param > writeIntTiles))
			{
				if (!list.Contains(hex))
				{
					list.Add(hex);
				}

				thisTile.param = writeIntTiles;
				thisTile.parent = parentTile;
				thisTile.parentEffect = parentEffect;

				if (isLightning)
				{
					thisTile.lightningParam = writeIntTiles;
				}

				// Score is inherited from the parent and halved if the parent is one of the
				// player's selected tiles, then raised by 5 per wave step beyond the parent.
				// Example: selected parent with score 20 at wave 1, this tile at wave 3: 10 +
				// (3-1)*5 = 20.
				if (parentTile.pos != null)
				{
					MainTile baseMainTile = GetMainTile(parentTile.pos.X, parentTile.pos.Y);
					if (selectedTilesList.Contains(baseMainTile))
					{
						thisTile.score = parentTile.score / 2;
					}
					else
					{
						thisTile.score = parentTile.score;
					}
					thisTile.score += ((thisTile.param - parentTile.param) * 5);
				}
				else
				{
					thisTile.score = parentTile.score;
				}

				// Once the game has ended, every tile reached here scores a flat 100.
				if (hasEnded)
				{
					thisTile.score = 100;
				}
			}
		}
	}

	//BOMB
	protected void addEffectBomb(List<HexTile> res, HexTile origin, TileRemoveInfo parentTile, bool triggerEffects)
	{
		// The bomb's waves are counted from the parent's wave: the origin at hit, direct
		// neighbours at hit+1, the outer tiles at hit+2.
		int hit = parentTile.param;

		//0
		addTileIfExists(MainObject.ObjectEffect.None, res, origin, hit, parentTile, triggerEffects);

		//1
		foreach (var tile in origin.GetNeighbors(null, true))
		{
			// The first ring is every neighbour returned by GetNeighbors, all in the same wave.
			addTileIfExists(MainObject.ObjectEffect.Bomb, res, tile, hit + 1, parentTile, triggerEffects);
		}

		//2
		addTileIfExists(MainObject.ObjectEffect.Bomb, res, origin.GetTileInVirtualDirection(HexTile.VirtualDirection.Left, 2), hit + 2, parentTile, triggerEffects);
		// The second ring is only four tiles two steps away: two virtual directions plus two
		// straight ones, not a full ring.
		addTileIfExists(MainObject.ObjectEffect.Bomb, res, origin.GetTileInVirtualDirection(HexTile.VirtualDirection.Right, 2), hit + 2, parentTile, triggerEffects);
		addTileIfExists(MainObject.ObjectEffect.Bomb, res, origin.GetTileInDirection(HexTile.Direction.Top, 2), hit + 2, parentTile, triggerEffects);
		addTileIfExists(MainObject.ObjectEffect.Bomb, res, origin.GetTileInDirection(HexTile.Direction.Bot, 2), hit + 2, parentTile, triggerEffects);
	}

	//LINE TOP
	protected void addEffectLineTop(List<HexTile> res, HexTile origin, TileRemoveInfo parentTile, bool triggerEffects)
	{
		// The line spreads from the origin in both directions one step per wave, so equally
		// distant tiles on each side are removed together.
		int hit = parentTile.param;

		//0
		addTileIfExists(MainObject.ObjectEffect.None, res, origin, hit, parentTile, triggerEffects);

		//-
		List<HexTile> tiles = new List<HexTile>();
		// One walker is created per direction, all starting at the origin. Walker j always steps
		// in direction (HexTile.Direction)j.
		for (int i = 0; i < HexTile.NUM_DIRECTIONS; i++)
		{
			tiles.Add(origin);
		}

		//lines
		int max = Mathf.Max(width, height) * 2;
		// Twice the larger board side bounds the walk. Walkers that leave the board become null
		// and stay null, and addTileIfExists ignores them. Example: an 8x10 board gives 20 steps.
		for (int i = 0; i < max; i++)
		{
			for (int j = 0; j < tiles.Count; j++)
			{
				if (tiles[j] != null)
				{
					tiles[j] = tiles[j].GetNeighbor((HexTile.Direction)j, true);
				}
			}

			hit++;
			// Only the walkers at indices 0 and 3 mark tiles; the other walkers are advanced but
			// never used.
			addTileIfExists(MainObject.ObjectEffect.LineTop, res, tiles[0], hit, parentTile, triggerEffects);
			addTileIfExists(MainObject.ObjectEffect.LineTop, res, tiles[3], hit, parentTile, triggerEffects);
		}
	}

	/// <summary>
	/// Walks from origin in dir until it leaves the board and returns false at the first cell
	/// holding a main tile whose Type is not Empty. A null origin counts as empty.
	/// </summary>
	protected bool isEmptyInDirection(HexTile origin, HexTile.Direction dir)
	{
		if (origin == null)
		{
			return true;
		}

		for (; origin != null; origin = origin.GetNeighbor(dir, true))
		{
			if ((GetMainTile(origin.X, origin.Y) != null) && (GetMainTile(origin.X, origin.Y).Type != MainTile.TileType.Empty))
			{
				return false;
			}
		}

		return true;
	}

	//LINE LEFT
	protected void addEffectLineLeft(List<HexTile> res, HexTile origin, TileRemoveInfo parentTile, bool triggerEffects)
	{
		// origin must be non-null, because its neighbours are read unguarded below.
		int hit = parentTile.param;

		//0
		addTileIfExists(MainObject.ObjectEffect.None, res, origin, hit, parentTile, triggerEffects);

		//1
		int max = Mathf.Max(width, height) * 2;

		// When the cells below both lower neighbours are all empty, the zigzag begins with the
		// upper diagonal instead of the lower one.
		bool zigzagUpward = isEmptyInDirection(origin.GetNeighbor(HexTile.Direction.BotLeft, true), HexTile.Direction.Bot)
				&& isEmptyInDirection(origin.GetNeighbor(HexTile.Direction.BotRight, true), HexTile.Direction.Bot);
		HexTile.Direction[] left =
			!zigzagUpward?
			new HexTile.Direction[] { HexTile.Direction.BotLeft, HexTile.Direction.TopLeft }:
			new HexTile.Direction[] { HexTile.Direction.TopLeft, HexTile.Direction.BotLeft };
		HexTile.Direction[] right =
			!zigzagUpward?
			new HexTile.Direction[] { HexTile.Direction.BotRight, HexTile.Direction.TopRight }:
			new HexTile.Direction[] { HexTile.Direction.TopRight, HexTile.Direction.BotRight };

		HexTile leftTile = origin;
		HexTile rightTile = origin;
		// Each walker alternates between its two diagonal directions, using index i % 2. Example,
		// without zigzagUpward: the left walker steps BotLeft, TopLeft, BotLeft and so on, and
		// each step is a new wave.
		for (int i = 0; i < max; i++)
		{
			hit++;
            
			if (leftTile != null)
			{
				leftTile = leftTile.GetNeighbor(left[i % 2], true);
			}
			if (rightTile != null)
			{
				rightTile = rightTile.GetNeighbor(right[i % 2], true);
			}

			if (leftTile != null)
			{
				addTileIfExists(MainObject.ObjectEffect.LineLeft, res, leftTile, hit, parentTile, triggerEffects);
			}
			if (rightTile != null)
			{
				addTileIfExists(MainObject.ObjectEffect.LineLeft, res, rightTile, hit, parentTile, triggerEffects);
			}
		}
	}

	//LIGHTNING
	protected void addEffectLightning(List<HexTile> res, HexTile origin, TileRemoveInfo parentTile, bool triggerEffects)
	{
		// The origin must hold a main tile: its Param is the value every other target must share.
		int currentParam = GetMainTile(origin.X, origin.Y).Param;
		int hit = parentTile.param;

		//0
		addTileIfExists(MainObject.ObjectEffect.None, res, origin, hit, parentTile, triggerEffects);

		//find all
		List<HexTile> tiles = hexBoard.GetTilesFromBottom();
		// Every matchable tile on the board with the same Param is marked in one shared wave. The
		// isLightning flag records lightningParam, which removeTiles compares with param.
		foreach (var tile in tiles)
		{
			MainTile mainTile = GetMainTile(tile.X, tile.Y);
			if ((mainTile != null) && canTileBeMatched(mainTile) && (mainTile.Param == currentParam))
			{
				addTileIfExists(MainObject.ObjectEffect.Lightning, res, hexBoard.GetTile(tile.X, tile.Y, true), hit, parentTile, triggerEffects, true);
			}
		}
	}
	#endregion

	#region Effect Sorting

	/// <summary>
	/// Removes only the first occurrence of val, so a list holding the effect twice keeps one copy.
	/// It does nothing when val is absent.
	/// </summary>
	protected void removeFirstEffectByValue(List<MainObject.ObjectEffect> arr, MainObject.ObjectEffect val)
	{
		for (int i = 0; i < arr.Count; i++)
		{
			if (arr[i] == val)
			{
				arr.RemoveAt(i);
				return;
			}
		}
	}

	/// <summary>
	/// Resolves the effect list for a tile once and stores it on parentTile.effects. Later calls
	/// for the same parent ignore the effects argument and reuse the stored list. The argument list
	/// itself is mutated and stored by reference.
	/// </summary>
	protected void getSortedEffectTiles(List<HexTile> res, HexTile origin, List<MainObject.ObjectEffect> effects, bool triggerEffects, TileRemoveInfo parentTile = null)
	{
		if (parentTile == null)
		{
			// Without an explicit parent, the origin's own remove info is the parent, so waves
			// start from the origin's param.
			parentTile = getRemoveTile(origin.X, origin.Y);
		}
		if (parentTile.effects == null)
		{
			if (parentTile.parentEffect != MainObject.ObjectEffect.None)
			{
				// A line effect triggered by a tile that was itself hit by a line is turned to the
				// other orientation, plain and triple alike. It is swapped only when the target
				// orientation is not already in the list.
				if (parentTile.parentEffect == MainObject.ObjectEffect.LineLeft)
				{
					//THIS TILE WAS HIT BY LEFT LINE, CHANGE IT TO TOP
					if (effects.Contains(MainObject.ObjectEffect.LineLeft) && !effects.Contains(MainObject.ObjectEffect.LineTop))
					{
						removeFirstEffectByValue(effects, MainObject.ObjectEffect.LineLeft);
						effects.Add(MainObject.ObjectEffect.LineTop);
					}
					if (effects.Contains(MainObject.ObjectEffect.TripleLineLeft) && !effects.Contains(MainObject.ObjectEffect.TripleLineTop))
					{
						removeFirstEffectByValue(effects, MainObject.ObjectEffect.TripleLineLeft);
						effects.Add(MainObject.ObjectEffect.TripleLineTop);
					}
				}
				if (parentTile.parentEffect == MainObject.ObjectEffect.LineTop)
				{
					//THIS TILE WAS HIT BY TOP LINE, CHANGE IT TO LEFT
					if (effects.Contains(MainObject.ObjectEffect.LineTop) && !effects.Contains(MainObject.ObjectEffect.LineLeft))
					{
						removeFirstEffectByValue(effects, MainObject.ObjectEffect.LineTop);
						effects.Add(MainObject.ObjectEffect.LineLeft);
					}
					if (effects.Contains(MainObject.ObjectEffect.TripleLineTop) && !effects.Contains(MainObject.ObjectEffect.TripleLineLeft))
					{
						removeFirstEffectByValue(effects, MainObject.ObjectEffect.TripleLineTop);
						effects.Add(MainObject.ObjectEffect.TripleLineLeft);
					}
				}
			}

			parentTile.effects = effects;
		}
		else
		{
			effects = parentTile.effects;
		}

		TileRemoveInfo hitTile = getRemoveTile(origin.X, origin.Y);
		// Every branch below that fires stamps the origin's effectHit with the parent wave.
		// Several branches can fire for one tile, and Cross fires both line branches.
		if (effects.Contains(MainObject.ObjectEffect.Bomb))
		{
			hitTile.effectHit = parentTile.param;
			addEffectBomb(res, origin, parentTile, triggerEffects);
		}

		if (effects.Contains(MainObject.ObjectEffect.Trident) || effects.Contains(MainObject.ObjectEffect.Cross))
		{
			hitTile.effectHit = parentTile.param;

			//0
			addTileIfExists(MainObject.ObjectEffect.Trident, res, origin, parentTile.param, parentTile, triggerEffects);
		}

		if (effects.Contains(MainObject.ObjectEffect.LineTop) || effects.Contains(MainObject.ObjectEffect.Cross))
		{
			hitTile.effectHit = parentTile.param;

			addEffectLineTop(res, origin, parentTile, triggerEffects);
		}

		if (effects.Contains(MainObject.ObjectEffect.TripleLineTop))
		{
			hitTile.effectHit = parentTile.param;

			addEffectLineTop(res, origin, parentTile, triggerEffects);
			// The two side tiles, one virtual step left and right, join at wave+1 and each starts
			// its own vertical line. Those lines count waves from parentTile.param, not from the
			// side tile.
			HexTile hex1 = origin.GetTileInVirtualDirection(HexTile.VirtualDirection.Left, 1);
			if (hex1 != null)
			{
				addTileIfExists(MainObject.ObjectEffect.TripleLineTop, res, hex1, parentTile.param + 1, parentTile, triggerEffects);
				addEffectLineTop(res, hex1, parentTile, triggerEffects);
			}
			HexTile hex2 = origin.GetTileInVirtualDirection(HexTile.VirtualDirection.Right, 1);
			if (hex2 != null)
			{
				addTileIfExists(MainObject.ObjectEffect.TripleLineTop, res, hex2, parentTile.param + 1, parentTile, triggerEffects);
				addEffectLineTop(res, hex2, parentTile, triggerEffects);
			}
		}

		if (effects.Contains(MainObject.ObjectEffect.TripleLineLeft))
		{
			hitTile.effectHit = parentTile.param;

			addEffectLineLeft(res, origin, parentTile, triggerEffects);
			// The triple horizontal line uses the Top and Bot neighbours as its side tiles.
			HexTile hex1 = origin.GetNeighbor(HexTile.Direction.Top, true);
			if (hex1 != null)
			{
				addTileIfExists(MainObject.ObjectEffect.TripleLineLeft, res, hex1, parentTile.param + 1, parentTile, triggerEffects);
				addEffectLineLeft(res, hex1, parentTile, triggerEffects);
			}
			HexTile hex2 = origin.GetNeighbor(HexTile.Direction.Bot, true);
			if (hex2 != null)
			{
				addTileIfExists(MainObject.ObjectEffect.TripleLineLeft, res, hex2, parentTile.param + 1, parentTile, triggerEffects);
				addEffectLineLeft(res, hex2, parentTile, triggerEffects);
			}
		}

		if (effects.Contains(MainObject.ObjectEffect.LineLeft) || effects.Contains(MainObject.ObjectEffect.Cross))
		{
			hitTile.effectHit = parentTile.param;

			addEffectLineLeft(res, origin, parentTile, triggerEffects);
		}

		if (effects.Contains(MainObject.ObjectEffect.Lightning))
		{
			hitTile.effectHit = parentTile.param;

			addEffectLightning(res, origin, parentTile, triggerEffects);
		}
	}
	#endregion

    #region Select Match
	/// <summary>
	/// Resets per-turn mob state, either the numbers or the full state, and then clears all
	/// per-cell remove info so new waves start from zero.
	/// </summary>
	protected void oncePerTurnClear(bool clearNumbers)
	{
		if (clearNumbers)
		{
			oncePerTurnClearNumbers();
		}
		else
		{
			oncePerTurnClearMobs();
		}
		clearRemoveTiles(0);
	}

	protected void mobsUpdateText(bool val)
	{
		forAllMobs(
			delegate (MainObject obj)
			{
				obj.Mob.UpdateText = val;
			});
	}

	protected void oncePerTurnClearMobs()
	{
		forAllMobs(
			delegate (MainObject obj)
			{
				obj.Mob.OncePerTurnClear();
			});
	}

	protected void oncePerTurnClearNumbers()
	{
		forAllMobs(
			delegate (MainObject obj)
			{
				obj.Mob.OncePerTurnClearNumbers();
			});
	}

	/// <summary>
	/// Returns true only when the selection was executed as a match. Either way the selection,
	/// highlights and triggers are cleared at the end.
	/// </summary>
	protected bool checkRemoveTiles(bool forceClear = false)
	{
		if (selectedTilesList.Count <= 0)
		{
			return false;
		}

		bool matchFound = false;

		bool shouldFinishTutorial = true;
		// During a tutorial turn that prescribes hexes, a selection of a different size is refused
		// even if it is long enough.
		if ((tutorial != null) && (turnIndex < tutorial.turns.Count) && (tutorial.turns[turnIndex].matchHexes.Count > 0) &&
			(tutorial.turns[turnIndex].matchHexes.Count != selectedTilesList.Count))
		{
			shouldFinishTutorial = false;
		}

		clearPositionsUpdates();

		if ((selectedTilesList.Count >= MIN_MATCH_TILES) && shouldFinishTutorial && !forceClear)
		{
			// This keeps a reference to the current list. clearSelectedTiles later assigns a new
			// list, so removedTilesListBase still holds this turn's selection for the delayed
			// callbacks.
			removedTilesListBase = selectedTilesList;

			waitingAnimations = 0;
			waitingAnimationsPriority = 0;

			// Order matters here: remove info is cleared first, getSortedRemovedTiles fills it
			// with waves, and removeTiles reads those waves to schedule removal.
			oncePerTurnClear(false);
			mobsUpdateText(false);
			getSortedRemovedTiles(matchedEffectsTriggerInPlace, null);
			// timeLeft is how long the removal animation lasts before the next state runs.
			timeLeft = removeTiles();

			currentState = GameState.Animate;
			nextState = GameState.Shuffle;

			forAllMobs(
				delegate (MainObject obj)
				{
					obj.Mob.MatchStarted();
				});

			clearTmpCrossEffect();
			onMatchesStart();
			getDynamicDifficultyParam();
			checkAddEffect();

			matchFound = true;

			initShuffle(true);
			HideTutorialTurn();
		}
		else
		{
			// A refused selection returns each tile to its default animation and restores its
			// effect.
			foreach (var tile in selectedTilesList)
			{
				tile.Object.SwitchStateMatchable(MatchableScript.AnimState.Default, false);
				tile.Object.ReturnEffect();
			}

			clearMobTileInsideMatchFuture();

			if (tutorialHand != null)
			{
				tutorialHand.Show(true);
			}
		}

		foreach (var tile in selectedTilesList)
		{
			getTileObject(tile).Deselect(true);
		}

		clearEffectHighlights(true);
		clearEffectTriggers();

		clearSelectedTiles();
		return matchFound;
	}

	protected void clearSelectedTiles()
	{
		Utils.DestroyChildren(selectCont);
		// The cancel-match window is hidden only for selections long enough to have shown it, so
		// this check must run before the list is replaced.
		if (selectedTilesList.Count >= MIN_CANCEL_BUTTON_TILES) {
			EventManager.Instance.QueueEvent(new WindowEvent("CancelMatch", "Hide"));
		}

		pointerIsDown = false;
		pointerIsDownVirtualTriggered = pointerIsDownVirtual = false;
		selectedTile = null;
		selectedTilesList = new List<MainTile>();
	}

	/// <summary>
	/// Groups the cells by wave: param marks tiles to remove, hitParam without param marks tiles
	/// that were hit but cannot be removed, and effectHit marks any cell an effect touched. Wave i
	/// runs after (i-1)*TILE_REMOVE_DELAY. The return value is the total duration: waves 1 to 3
	/// give 3*TILE_REMOVE_DELAY plus TILES_REMOVE_DELAY_AFTER.
	/// </summary>
	protected float removeTiles()
	{
		int maxParam = 0;
		Dictionary<int, List<MainTile>> removeTilesHit = new Dictionary<int, List<MainTile>>();
		Dictionary<int, List<HexTile>> enemyTilesHit = new Dictionary<int, List<HexTile>>();
		Dictionary<int, List<HexTile>> effectTilesHit = new Dictionary<int, List<HexTile>>();
		List<MainTile> removedTiles = new List<MainTile>();
		List<MainTile> hitTiles = new List<MainTile>();
		List<MainTile> effectTiles = new List<MainTile>();

		//SORT, NEEDED FOR ANIMATION
		for (var x = 0; x < width; x++)
		{
			for (var y = 0; y < height; y++)
			{
				TileRemoveInfo tile = getRemoveTile(x, y);

				// Cells with param set must have pos set, because pos is read here to find the
				// main tile.
				if (tile.param > 0)
				{
					if (!removeTilesHit.ContainsKey(tile.param))
					{
						removeTilesHit.Add(tile.param, new List<MainTile>());
					}

					MainTile mainTile = GetMainTile(tile.pos.X, tile.pos.Y);
					if (mainTile != null)
					{
						removeTilesHit[tile.param].Add(mainTile);
						removedTiles.Add(mainTile);
					}

					maxParam = Mathf.Max(maxParam, tile.param);
				}

				if ((tile.hitParam > 0) && (tile.param == 0))
				{
					if (!enemyTilesHit.ContainsKey(tile.hitParam))
					{
						enemyTilesHit.Add(tile.hitParam, new List<HexTile>());
					}
					HexTile curTile = hexBoard.GetTile(tile.pos.X, tile.pos.Y, true);
					enemyTilesHit[tile.hitParam].Add(curTile);

					MainTile mainTile = GetMainTile(tile.pos.X, tile.pos.Y);
					if (mainTile != null)
					{
						hitTiles.Add(mainTile);
					}

					maxParam = Mathf.Max(maxParam, tile.hitParam);
				}

				if (tile.effectHit > 0)
				{
					if (!effectTilesHit.ContainsKey(tile.effectHit))
					{
						effectTilesHit.Add(tile.effectHit, new List<HexTile>());
					}
					HexTile curTile = hexBoard.GetTile(tile.pos.X, tile.pos.Y, true);
					effectTilesHit[tile.effectHit].Add(curTile);

					MainTile mainTile = GetMainTile(tile.pos.X, tile.pos.Y);
					if (mainTile != null)
					{
						effectTiles.Add(mainTile);
					}

					maxParam = Mathf.Max(maxParam, tile.effectHit);
				}
			}
		}

		int maxCount = removedTiles.Count;
		// Only the highest tier reached is reported. The count includes every tile in a removal
		// wave, before canTileBeRemoved is checked. Example: 85 tiles report tiles_80 only.
		if (maxCount >= 80)
		{
			AchievementsMgr.Instance.SetAchievementProgress("tiles_80", 1, 1);
		}
		else
		if (maxCount >= 60)
		{
			AchievementsMgr.Instance.SetAchievementProgress("tiles_60", 1, 1);
		}
		else
		if (maxCount >= 30)
		{
			AchievementsMgr.Instance.SetAchievementProgress("tiles_30", 1, 1);
		}

		//ink
		bool hasInkTiles = false;
		// Any ink tile in the player's selection changes the ink flag of every selected tile's
		// MatchInfo below.
		foreach (var tile in removedTilesListBase)
		{
			if (tile.Object.Id == Constants.MAIN_TILE_OBJECT_MATCHABLE_INK)
			{
				hasInkTiles = true;
			}
		}

		for (int i = 1; i <= maxParam; i++)
		{
			float delay = (i - 1) * TILE_REMOVE_DELAY;
			if (removeTilesHit.ContainsKey(i))
			{
				foreach (var tile in removeTilesHit[i])
				{
					bool isRemoved = false;

					int bonus = 0;
					if (addPlusBonuses && (tile.Object.BonusType == MainObject.ObjectBonus.Plus))
					{
						bonus = tile.Object.BonusParam;
					}

					// Ink tiles of type MatchableSpecial are removed even when canTileBeRemoved
					// refuses them.
					if (canTileBeRemoved(tile, false) || ((tile.Type == MainTile.TileType.MatchableSpecial) && (tile.Object.Id == Constants.MAIN_TILE_OBJECT_MATCHABLE_INK)))
					{
						// The board cell is cleared at once, while the visual removal, score text
						// and doRemoveTile wait for the wave's delay.
						SetMainTile(tile.X, tile.Y, null);
						isRemoved = true;

						//plus
						if (addPlusBonuses && (removedTilesListBase.Contains(tile)))
						{
							getRemoveTile(tile.X, tile.Y).addBonus = 1;
						}

						TileRemoveStruct trs = new TileRemoveStruct();
						trs.tile = tile;
						TileRemoveInfo ri = getRemoveTile(tile.X, tile.Y);
						// True when lightning reached the tile in the same wave that removes it;
						// doRemoveTile receives the negation.
						trs.shouldAddLightningEffect = ri.lightningParam == ri.param;
						bool isSelected = selectedTilesList.Contains(tile);
						trs.score = ri.score;
						// Since && binds tighter than ||, the ink flag is set when the selection
						// holds ink and this tile was selected, or when the tile itself is ink.
						trs.matchInfo = new MatchInfo(tile.Param, trs.score, isSelected, isRemoved, bonus, hasInkTiles && ri.selectedTile || tile.Object.Id == Constants.MAIN_TILE_OBJECT_MATCHABLE_INK);

						// The total score is updated immediately; only its floating text is
						// delayed.
						score += trs.score;

						ThreadsafeTimer.Add(boardCont).Later(delay, tileRemoveCallback, trs);
					}

                    // Mobs are notified for every tile in the wave, removed or not.
                    // isPreventRemove is read when the timer fires, so it sees the board as it is
                    // then.
                    ThreadsafeTimer.Add(boardCont).Later(delay,
						delegate(object obj)
						{
							MainTile matchedTile = (MainTile)obj;
							bool preventRemove = isPreventRemove(matchedTile.X, matchedTile.Y);

							forAllMobs(
								delegate (MainObject mob)
								{
									if (mob.ContainsTile(matchedTile.X, matchedTile.Y))
									{
										mob.Mob.TileInsideMatched(matchedTile, removedTilesListBase, removedTiles, false);
									}
								});

							if (!preventRemove)
							{
								var objsToCallCallback = getMobsNeighborhood(matchedTile);
								foreach (var mainObject in objsToCallCallback)
								{
									mainObject.Mob.NeighborMatched(matchedTile, removedTilesListBase, removedTiles, false);
								}
							}
						}, tile);
				}
			}

			if (enemyTilesHit.ContainsKey(i))
			{
				foreach (var tile in enemyTilesHit[i])
				{
					// Hit but unremovable cells only notify the mobs covering them, at the same
					// delay as the removals in that wave.
					ThreadsafeTimer.Add(boardCont).Later(delay,
						delegate(object obj)
						{
							HexTile hitHex = (HexTile)obj;
							forAllMobs(
								delegate (MainObject mob)
								{
									if (mob.ContainsTile(hitHex.X, hitHex.Y))
									{
										mob.Mob.TileInsideHit(hitHex, removedTilesListBase, removedTiles, hitTiles, false);
									}
								});
						}, tile);
				}
			}

			if (effectTilesHit.ContainsKey(i))
			{
				foreach (var tile in effectTilesHit[i])
				{
					ThreadsafeTimer.Add(boardCont).Later(delay,
						delegate(object obj)
						{
							HexTile hitHex = (HexTile)obj;
							forAllMobs(
								delegate (MainObject mob)
								{
									if (mob.ContainsTile(hitHex.X, hitHex.Y))
									{
										mob.Mob.TileInsideHitEffect(hitHex, removedTilesListBase, removedTiles, effectTiles, false);
									}
								});
						}, tile);
				}
			}
		}

		updateUI(true);
		if (!hasEnded)
		{
			// The match text is given the number of tiles in removal waves and the total wave
			// duration.
			checkMatchText(removedTiles.Count, maxParam * TILE_REMOVE_DELAY);
		}

		return maxParam * TILE_REMOVE_DELAY + TILES_REMOVE_DELAY_AFTER;
	}

	/// <summary>
	/// Timer callback for one removed tile: it shows the tile's score text and then runs the
	/// removal with the precomputed MatchInfo.
	/// </summary>
	private void tileRemoveCallback(object o)
	{
		TileRemoveStruct trs = (TileRemoveStruct)o;
		addScoreText(trs.tile.X, trs.tile.Y, trs.score, getTileTextIndex(trs.tile));
		doRemoveTile(trs.tile, trs.matchInfo, !trs.shouldAddLightningEffect);
	}
	#endregion

	#region UTILS/HELPERS
	/// <summary>
	/// Converts board coordinates to the cell's centre position and shows the score there.
	/// </summary>
	protected pQueue addScoreText(int x, int y, int score, int color)
	{
		Vector2 pos = GetCenterPositionFromCoordinates(x, y);
		return addScoreTextDirect(pos.x, pos.y, score, color);
	}

	protected pQueue addScoreTextDirect(float x, float y, int score, int color)
	{
		// The text object comes from the pool and starts at alpha 0, committed, so it stays
		// invisible until the queued tweens fade it in.
		GameObject obj = ObjectPool.Instance.GetObject("ScoreText");
		obj.transform.parent = effectsCont.transform;
		obj.transform.localPosition = new Vector3(x, y, -15000f);

		tk2dTextMesh text = obj.GetComponent<tk2dTextMesh>();
		text.text = Sprintf.s("%d", score);
		text.textureGradient = color;

		text.alpha = 0;
		text.Commit();

		Vector3 posFrom = obj.transform.localPosition + new Vector3(0f, 0f, 0f);
		// The text rises by half of HEX_Y_DIFF while its alpha tweens up and then back down.
		Vector3 posTo = posFrom + new Vector3(0f, HEX_Y_DIFF / 2f, 0f);

		pQueue q = pQueue.AddQueue(obj, false);
		q.AddTween(obj, pTweenParams.Build3(posFrom, posTo, 2f, pEasing.EaseType.linear, "ptuLocalPosition", "ptcOPReclaim", false), 0f);

		q.AddTween(obj, pTweenParams.BuildF(0f, 1f, 0.5f, pEasing.EaseType.easeOutSine, "ptuTextAlpha", null, false), 0.5f);
		q.AddTween(obj, pTweenParams.BuildF(1f, 0f, 1f, pEasing.EaseType.linear, "ptuTextAlpha", null, false), 0f);

		return q;
	}

	protected void clearPositionsUpdates()
	{
		for (int x = 0; x < width; x++)
		{
			for (int y = 0; y < height; y++)
			{
		        set2dArrayB(positionsUpdated, x, y, false);
			}
		}
	}

	/// <summary>
	/// Moving distance steps in one direction is the same as a direction list with dir repeated
	/// distance times.
	/// </summary>
	public List<MainTile> GetDisplacedTilesWhenMovingMob(MainObject mob, HexTile.Direction dir, int distance = 1)
	{
		List<HexTile.Direction> dirs = new List<HexTile.Direction>();
		for (int i = 0; i < distance; i++)
		{
			dirs.Add(dir);
		}

		return GetDisplacedTilesWhenMovingMob(mob, dirs);
	}

	/// <summary>
	/// Reports the non-mob tiles that the mob's cells would land on, without changing the board.
	/// The loop breaks at the first cell whose destination is off the board, so any later cells are
	/// not examined.
	/// </summary>
	public List<MainTile> GetDisplacedTilesWhenMovingMob(MainObject mob, List<HexTile.Direction> dirs)
	{
		List<MainTile> displaced = new List<MainTile>();
		foreach (var tile in mob.OccupiedTiles)
		{
			//get destination tile
			var hexTile = hexBoard.GetTile(tile.X, tile.Y, true);
			var hexTo = hexTile.GetTileInDirections(dirs);
			if (hexTo == null)
			{
				break;
			}

			//main tile to remove
			MainTile mainTo = GetMainTile(hexTo.X, hexTo.Y);
			if ((mainTo != null) && (!mob.OccupiedTiles.Contains(mainTo)))
			{
				displaced.Add(mainTo);
			}
		}

		return displaced;
	}

	/// <summary>
	/// This runs in three passes. The first vacates the mob's cells and collects the tiles in its
	/// way. The second places each mob cell at its destination and maps destination to source. The
	/// third moves each displaced tile back along that map to a freed cell. Every destination must
	/// be on the board, because hexTo is not checked for null here.
	/// </summary>
	protected List<MainTile> moveMob(MainObject mob, List<HexTile.Direction> dirs)
	{
		List<MainTile> displaced = new List<MainTile>();
		foreach (var tile in mob.OccupiedTiles)
		{
			//get destination tile
			var hexTile = hexBoard.GetTile(tile.X, tile.Y, true);
			var hexTo = hexTile.GetTileInDirections(dirs);

			//main tile to remove
			MainTile mainTo = GetMainTile(hexTo.X, hexTo.Y);
			if ((mainTo != null) && (!mob.OccupiedTiles.Contains(mainTo)))
			{
				displaced.Add(mainTo);
			}

			SetMainTile(tile.X, tile.Y, null);
		}

		Dictionary<HexTile, HexTile> hexDict = new Dictionary<HexTile, HexTile>();
		foreach (var tile in mob.OccupiedTiles)
		{
			var hexTile = tile.Hex;
			var hexTo = hexTile.GetTileInDirections(dirs);
			hexDict[hexTo] = hexTile;

			SetMainTile(hexTo.X, hexTo.Y, tile);
			tile.SetPosition(hexTo.X, hexTo.Y);
		}

		Vector2 pos = GetCenterPositionFromCoordinates(mob.BaseTile.X, mob.BaseTile.Y);
		mob.SetTargetPosition(pos.x, pos.y);

		foreach (var tile in displaced)
		{
			var prevTile = tile.Hex;
			// Example: a mob on A and B steps so that B goes to C and A goes to B, and a tile sat
			// on C. The map holds C→B and B→A. From C the walk goes to B, then to A, and A is
			// empty, so the tile moves to A.
			while ((GetMainTile(prevTile.X, prevTile.Y) != null) && hexDict.ContainsKey(prevTile))
			{
				prevTile = hexDict[prevTile];
			}

			if (GetMainTile(prevTile.X, prevTile.Y) == null)
			{
				moveTileTo(tile, prevTile.X, prevTile.Y, false);
			}
		}

		return displaced;
	}

	protected bool moveMobDirect(MainObject mob, int x, int y)
	{
		// The base position is saved before the loop, because SetPosition changes the mob tiles'
		// coordinates while offsets are still being computed.
		int baseX = mob.BaseTile.X;
		int baseY = mob.BaseTile.Y;
		foreach (var tile in mob.OccupiedTiles)
		{
			//get destination tile
			int dX = tile.X - baseX;
			int dY = tile.Y - baseY;
			int toX = x + dX;
			int toY = y + dY;

			SetMainTile(tile.X, tile.Y, null);
			// Whatever main tile sits at each target is destroyed, not displaced. The method
			// returns true in every case.
			DestroyMainTile(toX, toY);
			SetMainTile(toX, toY, tile);
			tile.SetPosition(toX, toY);
		}

		Vector2 pos = GetCenterPositionFromCoordinates(mob.BaseTile.X, mob.BaseTile.Y);
		mob.SetTargetPosition(pos.x, pos.y);

		return true;
	}
	#endregion

	/// <summary>
	/// Scans the main, background and foreground layers. A multi-cell object appears in several
	/// cells, so the list is deduplicated.
	/// </summary>
	public List<MainObject> GetGeneratedObjects()
	{
		List<MainObject> objs = new List<MainObject>();

		for (int x = 0; x < width; x++)
		{
			for (int y = 0; y < height; y++)
			{
				List<MainTile> checkTiles = new List<MainTile>();
				checkTiles.Add(GetMainTile(x, y));
				checkTiles.Add(GetBgTile(x, y));
				checkTiles.Add(GetFgTile(x, y));

				foreach (var tile in checkTiles)
				{
					if ((tile != null) && (tile.Object.IsGeneratedItem) && (!objs.Contains(tile.Object)))
					{
						objs.Add(tile.Object);
					}
				}
			}
		}
	
		return objs;
	}

	public List<MainObject> GetNeighboringObjects(HexTile hexFrom)
	{
		List<MainObject> objs = new List<MainObject>();

		// Objects spanning several neighbouring cells are listed once.
		var neighbors = hexFrom.GetNeighbors(null, true);
		foreach (var hex in neighbors)
		{
			MainTile tile = GetMainTile(hex.X, hex.Y);
			if ((tile != null) && (tile.Object != null) && (!objs.Contains(tile.Object)))
			{
				objs.Add(tile.Object);
			}
		}

		return objs;
	}

	#region Remove
	public void RemoveMobMain(MainObject obj, bool effect = false, bool addScore = true)
	{
		// Score is given only for ids listed in MAIN_TILE_OBJECTS with a positive score, and only
		// when addScore is set.
		if (Constants.getMAIN_TILE_OBJECTS().ContainsKey(obj.Id))
		{
			Constants.MainTileObject type = Constants.getMAIN_TILE_OBJECTS()[obj.Id];

			//score
			if ((type.score > 0) && addScore)
			{
				addScoreTextDirect(obj.BoardObj.transform.localPosition.x, obj.BoardObj.transform.localPosition.y, type.score, getTileTextIndex(obj.BaseTile));
				score += type.score;
				updateUI(true);
			}
		}

		//remove object
		onMobRemoved(obj);
		// doRemoveTile gets the base tile with no MatchInfo. Afterwards every occupied cell is
		// cleared, because a multi-cell mob fills more than its base cell.
		doRemoveTile(obj.BaseTile, null, true);

		foreach (var it in obj.OccupiedTiles)
		{
			SetMainTile(it.X, it.Y, null);
			if (effect)
			{
				TriggerTileChangeEffect(it.X, it.Y);
			}
		}
	}

	public void RemoveMobBg(MainObject mainObj, bool effect = true)
	{
		onMobRemoved(mainObj);
		// Removal listeners are called twice, with true and with false, before the background
		// cells are cleared.
		onTileRemoved(mainObj.Id, mainObj.Param, true);
		onTileRemoved(mainObj.Id, mainObj.Param, false);
		tileIsRemoved(mainObj.Id, mainObj.Param);

		foreach (var it in mainObj.OccupiedTiles)
		{
			clearBgFgTile(it.X, it.Y, bgTiles);
			if (effect)
			{
				TriggerTileChangeEffect(it.X, it.Y);
			}
		}
	}

	public void RemoveMobFg(MainObject mainObj, bool effect = true)
	{
		onMobRemoved(mainObj);
		// Uses the same notification order as RemoveMobBg, but clears the foreground layer.
		onTileRemoved(mainObj.Id, mainObj.Param, true);
		onTileRemoved(mainObj.Id, mainObj.Param, false);
		tileIsRemoved(mainObj.Id, mainObj.Param);

		foreach (var it in mainObj.OccupiedTiles)
		{
			clearBgFgTile(it.X, it.Y, fgTiles);
			if (effect)
			{
				TriggerTileChangeEffect(it.X, it.Y);
			}
		}
	}
	#endregion

	/// <summary>
	/// Mobs add their maximum value to the difficulty progress, and ice adds one more.
	/// </summary>
	protected void onMobRemoved(MainObject obj)
	{
		//dynamic difficulty
		if (obj.Mob != null)
		{
			dynamicDifficulty.progressDone += obj.Mob.GetMaxValue();
		}
		if (obj.Id == Constants.FOREGROUND_TILE_OBJECT_ICE)
		{
			dynamicDifficulty.progressDone++;
		}
	}

	public int GetHeight()
	{
		return height;
	}

	public int GetWidth()
	{
		return width;
	}

	public void CallMobChildren(MobBase parent, UnityEngine.Object param)
	{
		forAllMobs(
			delegate (MainObject obj)
			{
				// Parents are compared by reference, so only mobs whose Parent is that exact
				// instance receive the callback.
				if (ReferenceEquals(obj.Mob.Parent, parent))
				{
					obj.Mob.ParentCallback(param);
				}
			});
	}

	/// <summary>
	/// The distance is measured between cell centres in board position units, not counted in hex
	/// steps.
	/// </summary>
	public float GetDistance(int fromX, int fromY, int toX, int toY)
	{
		Vector2 p1 = GetCenterPositionFromCoordinates(fromX, fromY);
		Vector2 p2 = GetCenterPositionFromCoordinates(toX, toY);

		return (p1 - p2).magnitude;
	}

	/// <summary>
	/// An empty cell is a no-op. Otherwise the object's destruction is scheduled after delay, but
	/// the board cell is cleared at once.
	/// </summary>
	public void DestroyMainTile(int x, int y, float delay = 0, bool showEffect = true)
	{
		MainTile tile = GetMainTile(x, y);
		if (tile != null)
		{
			tile.Object.ScheduleDestroy(delay);
			if (showEffect)
			{
				triggerTileDestroy(delay, tile.X, tile.Y);
			}
			SetMainTile(tile.X, tile.Y, null);
		}
	}

	public void TileAdded(int id, int param)
	{
		onTileAdded(id, param);
	}

	public bool BossDamage(int val)
	{
		return (onBossDamage(val));
	}
}
