/*
 * Runs the board's special tile effects on a hex grid: picking a bonus effect when the selected
 * chain reaches a length threshold, showing trigger markers and highlights, previewing merged
 * effects on the current tile, and working out which tiles an activation hits.
 * getSelectedEffectTiles does the core work. It resets the per-tile remove info, marks selected
 * tiles with their 1-based chain order and score, gathers effects, and spreads chain reactions
 * through getSortedEffectTiles until the board stops changing. When triggerEffects is set, it also
 * schedules sounds, fireball lines and bombs with delays that grow with chain order.
 * updateEffectHighlight runs the same pass with triggerEffects false to build a preview, while
 * getSortedRemovedTiles runs it for real.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class GameBoard : GameBoardBase, IEventListener
{
	protected void checkAddEffect()
	{
		// The first entry of addEffectsList whose fromLength the chain has reached wins and the
		// loop breaks, so the list order decides which threshold applies when several are reached.
		int length = selectedTilesList.Count;
		foreach(AddEffectInfo info in addEffectsList)
		{
			if(length >= info.fromLength)
			{
				MainObject.ObjectEffect effect = Utils.GetRandomItem(info.effects);
				// When dynamic difficulty is helping the player win, this always applies above a
				// rate of 0.5 and otherwise with probability equal to the rate. A line effect is
				// then turned to match level.helpDirection, for example LineTop becomes LineLeft
				// on a horizontal-help level.
				if(dynamicDifficulty.difficulty == Constants.DYNAMIC_DIFFICULTY_HELP_WIN && (dynamicDifficulty.difficultyRate > 0.5f || Utils.GetProbabilityOutcome(dynamicDifficulty.difficultyRate)))
				{
					if(level.helpDirection == Constants.HELP_DIRECTION_HORIZONTAL && effect == MainObject.ObjectEffect.LineTop)
					{
						effect = MainObject.ObjectEffect.LineLeft;
					}
					else if(level.helpDirection == Constants.HELP_DIRECTION_VERTICAL && effect == MainObject.ObjectEffect.LineLeft)
					{
						effect = MainObject.ObjectEffect.LineTop;
					}
					else if(level.helpDirection == Constants.HELP_DIRECTION_HORIZONTAL && effect == MainObject.ObjectEffect.TripleLineTop)
					{
						effect = MainObject.ObjectEffect.TripleLineLeft;
					}
					else if(level.helpDirection == Constants.HELP_DIRECTION_VERTICAL && effect == MainObject.ObjectEffect.TripleLineLeft)
					{
						effect = MainObject.ObjectEffect.TripleLineTop;
					}
				}
				else if(IsDDHelpLose())
				{
					if(level.helpDirection == Constants.HELP_DIRECTION_HORIZONTAL && effect == MainObject.ObjectEffect.LineLeft)
					{
						effect = MainObject.ObjectEffect.LineTop;
					}
					else if(level.helpDirection == Constants.HELP_DIRECTION_VERTICAL && effect == MainObject.ObjectEffect.LineTop)
					{
						effect = MainObject.ObjectEffect.LineLeft;
					}
					else if(level.helpDirection == Constants.HELP_DIRECTION_HORIZONTAL && effect == MainObject.ObjectEffect.TripleLineLeft)
					{
						effect = MainObject.ObjectEffect.TripleLineTop;
					}
					else if(level.helpDirection == Constants.HELP_DIRECTION_VERTICAL && effect == MainObject.ObjectEffect.TripleLineTop)
					{
						effect = MainObject.ObjectEffect.TripleLineLeft;
					}
				}
				// The marker sits on the tile where the threshold was reached: with fromLength 5
				// it is selectedTilesList[4]. This index is valid because length >= fromLength, as
				// long as fromLength is at least 1.
				addInitEffectDelayed(effect, createEffectTriggerSmall(info.color, selectedTilesList[info.fromLength-1].Hex));
				break;
			}
		}
	}

	/// <summary>
	/// Takes a small trigger marker from the pool, colours it, and gives it a 5-second wandering
	/// path around the hex centre.
	/// </summary>
	protected EffectTriggerScript createEffectTriggerSmall(Color color, HexTile hex)
	{
		Vector2 center = GetCenterPositionFromCoordinates(hex.X, hex.Y);
		Vector3 pos = new Vector3(center.x, center.y, 0);
		GameObject effectObj = ObjectPool.Instance.GetObject("EffectTriggerSmall");
		effectObj.transform.parent = effectsCont.transform;
		effectObj.transform.localPosition = pos;
		EffectTriggerScript effect = effectObj.GetComponent<EffectTriggerScript>();
		effect.SetColor(color, -1, -1);

		pQueue queue = pQueue.AddQueue(effectObj, true);
		float distance = 20f;
		float time = 5f;
		// The random angle in [0, π) rotates the path. The marker visits four points 20 units from
		// the centre, at offset, +90°, −90° and +180°, then returns to the centre.
		float offset = Utils.GetRandomFloat(0f, Mathf.PI);
		List<Vector3> vectors = new List<Vector3>(new Vector3[] {
			pos,
			pos + new Vector3(Mathf.Cos(offset)*distance, Mathf.Sin(offset)*distance, 0),
			pos + new Vector3(Mathf.Cos(offset+Mathf.PI/2)*distance, Mathf.Sin(offset+Mathf.PI/2)*distance, 0),
			pos + new Vector3(Mathf.Cos(offset-Mathf.PI/2)*distance, Mathf.Sin(offset-Mathf.PI/2)*distance, 0),
			pos + new Vector3(Mathf.Cos(offset+Mathf.PI)*distance, Mathf.Sin(offset+Mathf.PI)*distance, 0),
			pos,
		});
		queue.AddTween(effectObj, pTweenParams.Build(vectors, 10, time, pEasing.EaseType.linear, "ptuLocalPosition", null, false), time);

		return effect;
	}

	/// <summary>
	/// Dropping the reference lets updateEffectTriggers create a new marker on its next call.
	/// </summary>
	protected void clearEffectTriggers()
	{
		if(lastEffectTrigger != null)
		{
			lastEffectTrigger.Hide();
		}
		lastEffectTrigger = null;
	}

	protected void clearEffectHighlights(bool highlightSelected = false)
	{
		// Selected tiles stay at half alpha only when plus bonuses and collectAnyMatchables are
		// both on and the caller asks for it. Every other highlight is hidden.
		bool plusEnabled = addPlusBonusesInclTutorial() && collectAnyMatchables;
		for(int x = 0; x < width; x++)
		{
			for(int y = 0; y < height; y++)
			{
				EffectHighlightScript tile = effectHighlightTiles[getIndex(x, y)];
				if(tile != null)
				{
					TileRemoveInfo removeInfo = getRemoveTile(x, y);
					if(plusEnabled && highlightSelected && removeInfo != null && removeInfo.selectedTile)
					{
						tile.HalfAlpha();
					}
					else
					{
						tile.Hide(true);
					}
				}
			}
		}
	}

	/// <summary>
	/// Runs the full effect pass with triggerEffects true, so stats, score bonuses and visuals are
	/// all applied.
	/// </summary>
	protected void getSortedRemovedTiles(bool triggerInPlace, CustomEffect effect = null)
	{
		getSelectedEffectTiles(true, triggerInPlace, effect);
	}

	/// <summary>
	/// Uses the same first-match rule over addEffectsList as checkAddEffect. It returns null when
	/// the chain is shorter than every threshold.
	/// </summary>
	protected AddEffectInfo getCurrentEffectListItem()
	{
		foreach(AddEffectInfo info in addEffectsList)
		{
			if(selectedTilesList.Count >= info.fromLength)
			{
				return info;
			}
		}
		return null;
	}

	/// <summary>
	/// Builds a merged preview of the chain's effects and attaches it to selectedTile. A triple
	/// line absorbs plain lines of its own orientation. If fewer than two triple lines were kept, a
	/// Cross absorbs all plain lines. Otherwise two or more lines of one orientation become the
	/// shared temporary Cross, and any single left or top line left over is shown as is. Example:
	/// LineLeft, LineLeft, LineTop gives no Cross, but the count of two lefts brings in the
	/// temporary Cross and removes all three lines.
	/// </summary>
	protected void updateSelectedEffects()
	{
		// This is reset on each call and set again only when the temporary Cross stands in for
		// duplicate lines; clearTmpCrossEffect relies on it.
		tmpCrossEffectEnabled = false;
		List<MainEffectScript> selectedEffects = new List<MainEffectScript>();
		foreach(MainTile tile in selectedTilesList)
		{
			MainEffectScript effect = tile.Object.GetEffect();
			if(effect != null)
			{
				selectedEffects.Add(effect);
			}
		}
		List<MainEffectScript> toShow = new List<MainEffectScript>();
		{
			MainEffectScript effect3LeftStart = effectsContain(selectedEffects, MainObject.ObjectEffect.TripleLineLeft);
			if(effect3LeftStart != null)
			{
				toShow.Add(effect3LeftStart);
				selectedEffects = removeEffectsFromList(selectedEffects, new List<MainObject.ObjectEffect> { MainObject.ObjectEffect.TripleLineLeft, MainObject.ObjectEffect.LineLeft });
			}
			MainEffectScript effect3TopStart = effectsContain(selectedEffects, MainObject.ObjectEffect.TripleLineTop);
			if(effect3TopStart != null)
			{
				toShow.Add(effect3TopStart);
				selectedEffects = removeEffectsFromList(selectedEffects, new List<MainObject.ObjectEffect> { MainObject.ObjectEffect.TripleLineTop, MainObject.ObjectEffect.LineTop });
			}
		}
		if(toShow.Count < 2)
		{
			MainEffectScript effectCross = effectsContain(selectedEffects, MainObject.ObjectEffect.Cross);
			if(effectCross != null)
			{
				toShow.Add(effectCross);
				selectedEffects = removeEffectsFromList(selectedEffects, new List<MainObject.ObjectEffect> { MainObject.ObjectEffect.Cross, MainObject.ObjectEffect.LineTop, MainObject.ObjectEffect.LineLeft });
			}
			// This runs after a real Cross has already removed every plain line, so a temporary
			// Cross is only used when no real Cross was selected.
			if(effectsContainNum(selectedEffects, MainObject.ObjectEffect.LineLeft) > 1 || effectsContainNum(selectedEffects, MainObject.ObjectEffect.LineTop) > 1)
			{
				toShow.Add(tmpCrossEffectScript);
				selectedEffects = removeEffectsFromList(selectedEffects, new List<MainObject.ObjectEffect> { MainObject.ObjectEffect.Cross, MainObject.ObjectEffect.LineTop, MainObject.ObjectEffect.LineLeft });
				tmpCrossEffectEnabled = true;
			}
			{
				MainEffectScript effectLineLeft = effectsContain(selectedEffects, MainObject.ObjectEffect.LineLeft);
				if(effectLineLeft != null)
				{
					toShow.Add(effectLineLeft);
					selectedEffects = removeEffectsFromList(selectedEffects, new List<MainObject.ObjectEffect> { MainObject.ObjectEffect.LineLeft });
				}
			}
			{
				MainEffectScript effectLineTop = effectsContain(selectedEffects, MainObject.ObjectEffect.LineTop);
				if(effectLineTop != null)
				{
					toShow.Add(effectLineTop);
					selectedEffects = removeEffectsFromList(selectedEffects, new List<MainObject.ObjectEffect> { MainObject.ObjectEffect.LineTop });
				}
			}
		}

		checkTmpCrossEffect();

		// The shared Cross goes back to the tile container, far out of view, before this call's
		// effects are attached. It stays hidden unless it is in toShow.
		tmpCrossEffect.transform.parent = mainTileCont.transform;
		tmpCrossEffect.transform.localPosition = new Vector3(10000, 10000, 10000);
		tmpCrossEffect.transform.localScale = Vector3.one;

		// The selected tiles' own effect visuals are hidden so that only the merged preview on
		// selectedTile shows.
		foreach(MainTile tile in selectedTilesList)
		{
			tile.Object.HideEffect();
		}
		foreach(MainEffectScript effect in toShow)
		{
			selectedTile.Object.AddTemporaryEffect(effect.gameObject);
		}
	}
	/// <summary>
	/// Lazily creates the shared Cross instance. Fields reset to null are rebuilt here on demand.
	/// </summary>
	protected void checkTmpCrossEffect()
	{
		if(tmpCrossEffectScript == null)
		{
			tmpCrossEffect = Instantiate(Resources.Load(MainEffectScript.GetEffectName(MainObject.ObjectEffect.Cross))) as GameObject;
			tmpCrossEffect.transform.parent = mainTileCont.transform;
			tmpCrossEffect.transform.localPosition = new Vector3(10000, 10000, 10000);
			tmpCrossEffect.transform.localScale = Vector3.one;
			tmpCrossEffectScript = tmpCrossEffect.GetComponent<MainEffectScript>();
			tmpCrossEffectScript.Init(MainObject.ObjectEffect.Cross);
			tmpCrossEffectScript.Appear();
		}
	}
	/// <summary>
	/// Removes the temporary Cross only if it was in use, then creates a fresh one at once, so
	/// tmpCrossEffectScript is non-null afterwards.
	/// </summary>
	protected void clearTmpCrossEffect()
	{
		if(tmpCrossEffectEnabled)
		{
			tmpCrossEffectScript.Remove();
			tmpCrossEffectEnabled = false;
			tmpCrossEffect = null;
			tmpCrossEffectScript = null;
			checkTmpCrossEffect();
		}
	}

	/// <summary>
	/// Returns the first effect of the given type, or null when none matches.
	/// </summary>
	private MainEffectScript effectsContain(List<MainEffectScript> effects, MainObject.ObjectEffect type)
	{
		foreach(MainEffectScript effect in effects)
		{
			if(effect.Type == type)
			{
				return effect;
			}
		}
		return null;
	}
	private int effectsContainNum(List<MainEffectScript> effects, MainObject.ObjectEffect type)
	{
		int num = 0;
		foreach(MainEffectScript effect in effects)
		{
			if(effect.Type == type)
			{
				num++;
			}
		}
		return num;
	}
	/// <summary>
	/// Returns a new filtered list and leaves the input list unchanged.
	/// </summary>
	private List<MainEffectScript> removeEffectsFromList(List<MainEffectScript> effects, List<MainObject.ObjectEffect> rem)
	{
		List<MainEffectScript> list = new List<MainEffectScript>();
		foreach(MainEffectScript effect in effects)
		{
			if(!rem.Contains(effect.Type))
			{
				list.Add(effect);
			}
		}
		return list;
	}

	/// <summary>
	/// Keeps a single large trigger marker on the tile where the current threshold was reached. The
	/// stored index equals fromLength, so an unchanged threshold returns early without recreating
	/// the marker or replaying the sound.
	/// </summary>
	protected void updateEffectTriggers()
	{
		AddEffectInfo info = getCurrentEffectListItem();
		if(lastEffectTrigger != null && info != null && lastEffectTrigger.index == info.fromLength)
			return;
		clearEffectTriggers();
		// When no threshold is reached, the old marker has already been cleared and nothing new is
		// shown.
		if(info == null)
			return;

		MainTile tile = selectedTilesList[info.fromLength-1];
		Vector2 center = GetCenterPositionFromCoordinates(tile.X, tile.Y);
		GameObject go = ObjectPool.Instance.GetObject("EffectTrigger");
		go.transform.parent = effectTriggerCont.transform;
		go.transform.localPosition = new Vector3(center.x, center.y, 0);
		lastEffectTrigger = go.GetComponent<EffectTriggerScript>();
		lastEffectTrigger.SetColor(info.color, tile.Object.Id, tile.Object.Param);
		lastEffectTrigger.index = info.fromLength;
		// The sound name is built from the matched entry's id.
		AudioMgr.Instance.PlaySound("connect_flashy" + info.id);
	}

	/// <summary>
	/// Clears old highlights, then runs the effect pass with triggerEffects false, so no stats,
	/// scores or visuals are triggered. It then lights each tile that is selected or was reached by
	/// an effect.
	/// </summary>
	protected void updateEffectHighlight(List<MainTile> selectedTilesList, bool forceShow = false, CustomEffect customEffect = null)
	{
		clearEffectHighlights();
		oncePerTurnClear(true);
		
		getSelectedEffectTiles(false, matchedEffectsTriggerInPlace, customEffect);

		// Here j runs across the width as x and i runs down the height as y, matching
		// getRemoveTile(x, y).
		for(int j = 0; j < width; j++)
		{
			for(int i = 0; i < height; i++)
			{
				TileRemoveInfo removeTile = getRemoveTile(j, i);
				if(removeTile != null)
				{
					MainTile mainTile = GetMainTile(removeTile.pos.X, removeTile.pos.Y);
					if(removeTile.effectHit > 0 || removeTile.selectedTile)
					{
						EffectHighlightScript tile = effectHighlightTiles[getIndex(j, i)];
						if(tile != null)
						{
							tile.Show();
						}
					}
				}
			}
		}

		updateMobTileInsideMatchFuture(selectedTilesList, forceShow);
	}

	/// <summary>
	/// index is the zero-based position in the chain, and later tiles score more: positions 0–2
	/// give 100, position 7 gives 250, and 19 or more gives 4000.
	/// </summary>
	protected int getSelectedTilesScore(int index)
	{
		if(index < 3)
		{
			return 100;
		}
		else if(index < 6)
		{
			return 150;
		}
		else if(index < 8)
		{
			return 250;
		}
		else if(index < 10)
		{
			return 500;
		}
		else if(index < 13)
		{
			return 750;
		}
		else if(index < 16)
		{
			return 1000;
		}
		else if(index < 19)
		{
			return 2000;
		}
		else
		{
			return 4000;
		}
	}

	/// <summary>
	/// Fills the per-tile remove info for the current selection and returns every hex reached by
	/// effects. triggerInPlace decides whether each selected effect fires from its own tile or all
	/// are collected and fired from the last selected tile.
	/// </summary>
	protected List<HexTile> getSelectedEffectTiles(bool triggerEffects, bool triggerInPlace, CustomEffect customEffect = null)
	{
		List<HexTile> tiles = new List<HexTile>();
		// The remove info must be reset first because params, scores and hits from the previous
		// call would otherwise carry over.
		clearRemoveTiles(0);

		int usedEffects = 0;
		for(int i = 0; i < selectedTilesList.Count; i++)
		{
			MainTile tile = selectedTilesList[i];
			TileRemoveInfo info = getRemoveTile(tile.X, tile.Y);
			// param is the 1-based chain order and later sets the visual delay. Selected tiles
			// always get param >= 1.
			info.hitParam = info.param = i + 1;
			info.score = getSelectedTilesScore(i);
			info.selectedTile = true;
			if(tile.Object.EffectType != MainObject.ObjectEffect.None)
			{
				usedEffects++;
			}
		}
		// Stats are counted only for a real activation, never for a highlight preview.
		if(triggerEffects && usedEffects > 0)
		{
			GameManager.Instance.Stats.FlashyUsed += usedEffects;
			GameManager.Instance.Challenge.FlashyUsed(usedEffects);
		}

		// In collected mode each effect type appears at most once. A second copy of a plain line
		// effect instead adds the first LineEffectHierarchy entry not yet collected, and adds
		// nothing if all are present. Effect types not listed here are not collected.
		List<MainObject.ObjectEffect> collectedEffects = new List<MainObject.ObjectEffect>();
		if(!triggerInPlace)
		{
			foreach(MainTile tile in selectedTilesList)
			{
				MainObject.ObjectEffect effect = tile.Object.EffectType;
				if(effect == MainObject.ObjectEffect.LineLeft || effect == MainObject.ObjectEffect.LineTop)
				{
					if(!collectedEffects.Contains(effect))
					{
						collectedEffects.Add(effect);
					}
					else
					{
						foreach(MainObject.ObjectEffect upgrade in MainObject.LineEffectHierarchy)
						{
							if(!collectedEffects.Contains(upgrade))
							{
								collectedEffects.Add(upgrade);
								break;
							}
						}
					}
				}
				else if(effect == MainObject.ObjectEffect.Bomb || effect == MainObject.ObjectEffect.Lightning || effect == MainObject.ObjectEffect.Cross || effect == MainObject.ObjectEffect.TripleLineLeft || effect == MainObject.ObjectEffect.TripleLineTop)
				{
					if(!collectedEffects.Contains(effect))
					{
						collectedEffects.Add(effect);
					}
				}
			}
		}

		// Collected effects fire from the last tile of the chain. With an empty selection this
		// stays null, but collectedEffects is empty then too, so it is never used.
		MainTile lastSelectedTile = null;
		HexTile lastSelectedHexTile = null;
		if(selectedTilesList.Count > 0)
		{
			lastSelectedTile = selectedTilesList[selectedTilesList.Count - 1];
			lastSelectedHexTile = hexBoard.GetTile(lastSelectedTile.X, lastSelectedTile.Y, true);
		}

		// A custom effect starts from a given coordinate that is not part of the chain. It gets
		// param 0 and the score of chain position 1, which is 150.
		if(customEffect != null)
		{
			HexTile customHex = hexBoard.GetTile(customEffect.x, customEffect.y, true);
			TileRemoveInfo customInfo = getRemoveTile(customEffect.x, customEffect.y);
			customInfo.hitParam = customInfo.param = 0;
			customInfo.score = getSelectedTilesScore(1);
			TileRemoveInfo hitInfo = new TileRemoveInfo();
			hitInfo.param = 1;
			hitInfo.score = customInfo.score;
			addTileIfExists(MainObject.ObjectEffect.None, tiles, customHex, 1, hitInfo, triggerEffects, false);
			// Clearing effectHit after the origin is added means the origin itself is not
			// highlighted as an effect hit.
			getRemoveTile(customHex.X, customHex.Y).effectHit = 0;
			getSortedEffectTiles(tiles, hexBoard.GetTile(customEffect.x, customEffect.y, true), new List<MainObject.ObjectEffect> { customEffect.effectType }, triggerEffects, hitInfo);
		}

		if(!triggerInPlace)
		{
			if(collectedEffects.Count > 0)
			{
				getSortedEffectTiles(tiles, lastSelectedHexTile, collectedEffects, triggerEffects, null);
			}
		}
		else
		{
			for(int i = 0; i < selectedTilesList.Count; i++)
			{
				MainTile tile = selectedTilesList[i];
				if(tile.Object.EffectType != MainObject.ObjectEffect.None)
				{
					getSortedEffectTiles(tiles, hexBoard.GetTile(tile.X, tile.Y, true), new List<MainObject.ObjectEffect> { tile.Object.EffectType }, triggerEffects, null);
				}
			}
		}

		// tiles.Count is re-read on each iteration, so tiles appended during the loop are visited
		// too. Effect tiles reached here that are not in the selection fire their own effects.
		for(int i = 0; i < tiles.Count; i++)
		{
			MainTile mainTile = GetMainTile(tiles[i].X, tiles[i].Y);
			if(mainTile != null && mainTile.Object.EffectType != MainObject.ObjectEffect.None && !selectedTilesList.Contains(mainTile))
			{
				getSortedEffectTiles(tiles, hexBoard.GetTile(mainTile.X, mainTile.Y, true), new List<MainObject.ObjectEffect> { mainTile.Object.EffectType }, triggerEffects, null);
			}
		}

		// The loop repeats until a full pass leaves removeBoardChanged false, which catches chain
		// reactions that reach new effect tiles. It is capped at 101 passes.
		int iterations = 0;
		while(true)
		{
			iterations++;
			removeBoardChanged = false;
			for(int i = 0; i < tiles.Count; i++)
			{
				MainTile mainTile = GetMainTile(tiles[i].X, tiles[i].Y);
				if(mainTile != null && mainTile.Object.EffectType != MainObject.ObjectEffect.None)
				{
					if(triggerInPlace || !selectedTilesList.Contains(mainTile))
					{
						getSortedEffectTiles(tiles, hexBoard.GetTile(mainTile.X, mainTile.Y, true), new List<MainObject.ObjectEffect> { mainTile.Object.EffectType }, triggerEffects, null);
					}
				}
			}
			if(!removeBoardChanged || iterations > 100)
			{
				break;
			}
		}

		// Only a real activation builds the trigger list, and a custom effect goes first. Tiles
		// are scanned from the bottom, and info.effects, when set, replaces a tile's own effect
		// type.
		if(triggerEffects)
		{
			List<TriggerEffect> triggeredEffects = new List<TriggerEffect>();
			if(customEffect != null)
			{
				triggeredEffects.Add(new TriggerEffect(new List<MainObject.ObjectEffect> { customEffect.effectType }, customEffect.x, customEffect.y));
			}
			foreach(HexTile hex in hexBoard.GetTilesFromBottom())
			{
				MainTile mainTile = GetMainTile(hex.X, hex.Y);
				if(mainTile != null)
				{
					bool isEffectTile = false;
					TileRemoveInfo info = getRemoveTile(mainTile.X, mainTile.Y);
					List<MainObject.ObjectEffect> effects = new List<MainObject.ObjectEffect>();
					if(triggerInPlace)
					{
						if(mainTile.Object.EffectType != MainObject.ObjectEffect.None && info.param > 0)
						{
							isEffectTile = true;
							effects = new List<MainObject.ObjectEffect> { mainTile.Object.EffectType };
							if(info.effects != null)
							{
								effects = info.effects;
							}
						}
					}
					else
					{
						if(mainTile.Object.EffectType != MainObject.ObjectEffect.None && !selectedTilesList.Contains(mainTile) && info.param > 0)
						{
							isEffectTile = true;
							effects = new List<MainObject.ObjectEffect> { mainTile.Object.EffectType };
							if(info.effects != null)
							{
								effects = info.effects;
							}
						}
						// In collected mode the last selected tile carries all collected effects,
						// replacing whatever was set above.
						if(mainTile == lastSelectedTile && collectedEffects.Count > 0)
						{
							isEffectTile = true;
							effects = collectedEffects;
						}
					}
					if(isEffectTile)
					{
						triggeredEffects.Add(new TriggerEffect(effects, mainTile.X, mainTile.Y));
					}
				}
			}
			foreach(TriggerEffect trigger in triggeredEffects)
			{
				HexTile tile = hexBoard.GetTile(trigger.x, trigger.y, true);
				// The delay grows with chain order: a tile with param 4 fires after 3 *
				// TILE_REMOVE_DELAY. This matches the speed of the fireball lines.
				float delay = (getRemoveTile(trigger.x, trigger.y).param - 1) * TILE_REMOVE_DELAY;
				foreach(MainObject.ObjectEffect type in trigger.effects)
				{
					// After the game has ended, the score is set to 1500 for each effect rather
					// than adding a per-type bonus.
					if(hasEnded)
					{
						getRemoveTile(trigger.x, trigger.y).score = 1500;
					}
					else
					{
						getRemoveTile(trigger.x, trigger.y).score += MainObject.GetEffectScoreBonus(type);
					}
					if(type == MainObject.ObjectEffect.LineLeft || type == MainObject.ObjectEffect.LineTop || type == MainObject.ObjectEffect.Cross || type == MainObject.ObjectEffect.TripleLineLeft || type == MainObject.ObjectEffect.TripleLineTop || type == MainObject.ObjectEffect.Bomb)
					{
						// The sound starts 0.2 seconds before the visual. Lightning plays no sound
						// here.
						ThreadsafeTimer.Add(boardCont).Later(delay - 0.2f, delegate (object obj)
						{
							AudioMgr.Instance.PlaySound("line_effect");
						}, null);
					}
					if(type == MainObject.ObjectEffect.LineLeft || type == MainObject.ObjectEffect.Cross)
					{
						// The horizontal line is shifted a quarter of HEX_Y_DIFF along the Bot
						// direction. The sign depends on whether the area below the bottom-left
						// neighbour is empty.
						Vector3 additionalOffset = (!isEmptyInDirection(tile.GetNeighbor(HexTile.Direction.BotLeft, true), HexTile.Direction.Bot) ? 1f : -1f) * tile.GetDirectionVector(HexTile.Direction.Bot) * HEX_Y_DIFF / 4f;
						triggerEffectLine(tile.X, tile.Y, delay, tile.GetVirtualDirectionVector(HexTile.VirtualDirection.Left), additionalOffset);
					}
					if(type == MainObject.ObjectEffect.LineTop || type == MainObject.ObjectEffect.Cross)
					{
						triggerEffectLine(tile.X, tile.Y, delay, tile.GetDirectionVector(HexTile.Direction.Top), Vector3.zero);
					}
					// Triple lines fire three parallel lines: from the tile and its left and right
					// neighbours for top, or its top and bottom neighbours for left. Each line
					// uses the centre tile's direction, and missing neighbours are skipped.
					if(type == MainObject.ObjectEffect.TripleLineTop)
					{
						triggerEffectLine(tile.X, tile.Y, delay, tile.GetDirectionVector(HexTile.Direction.Top), Vector3.zero);
						HexTile sideTile = tile.GetTileInVirtualDirection(HexTile.VirtualDirection.Left, 1);
						if(sideTile != null)
						{
							triggerEffectLine(sideTile.X, sideTile.Y, delay, tile.GetDirectionVector(HexTile.Direction.Top), Vector3.zero);
						}
						sideTile = tile.GetTileInVirtualDirection(HexTile.VirtualDirection.Right, 1);
						if(sideTile != null)
						{
							triggerEffectLine(sideTile.X, sideTile.Y, delay, tile.GetDirectionVector(HexTile.Direction.Top), Vector3.zero);
						}
					}
					if(type == MainObject.ObjectEffect.TripleLineLeft)
					{
						triggerEffectLine(tile.X, tile.Y, delay, tile.GetVirtualDirectionVector(HexTile.VirtualDirection.Left), Vector3.zero);
						HexTile neighbor = tile.GetNeighbor(HexTile.Direction.Top, true);
						if(neighbor != null)
						{
							triggerEffectLine(neighbor.X, neighbor.Y, delay, tile.GetVirtualDirectionVector(HexTile.VirtualDirection.Left), Vector3.zero);
						}
						neighbor = tile.GetNeighbor(HexTile.Direction.Bot, true);
						if(neighbor != null)
						{
							triggerEffectLine(neighbor.X, neighbor.Y, delay, tile.GetVirtualDirectionVector(HexTile.VirtualDirection.Left), Vector3.zero);
						}
					}
					if(type == MainObject.ObjectEffect.Bomb)
					{
						Vector2 center = GetCenterPositionFromCoordinates(tile.X, tile.Y);
						// The centre is passed as timer state and offset from the effects
						// container's world position. The z of −5000 matches the other effect
						// visuals.
						ThreadsafeTimer.Add(boardCont).Later(delay, delegate (object obj)
						{
							Vector2 v = (Vector2)obj;
							addBombEffect(effectsCont.transform.position + new Vector3(v.x, v.y, -5000));
						}, center);
					}
				}
			}
		}
		return tiles;
	}

	protected void addBombEffect(Vector3 pos)
	{
		// The instance is destroyed after 1.5 seconds. It is activated only after it has been
		// placed under effectsCont.
		GameObject bombAdd = Instantiate(Resources.Load("BombEffect")) as GameObject;
		Utils.ObjectActive(bombAdd, false);
		bombAdd.transform.parent = effectsCont.transform;
		bombAdd.transform.position = pos;
		Utils.ObjectActive(bombAdd, true);
		ScheduleDestroyScript.ScheduleDestroy(bombAdd, 1.5f);
	}

	/// <summary>
	/// Fires two fireballs in opposite directions from the tile centre. They travel at HEX_X_DIFF
	/// per TILE_REMOVE_DELAY, which is one hex per removal step. For a unit direction each covers 2
	/// * width * HEX_X_DIFF, which takes 2 * width * TILE_REMOVE_DELAY; with width 8 that is 16
	/// steps.
	/// </summary>
	protected void triggerEffectLine(int x, int y, float delay, Vector2 diff, Vector3 originOffset)
	{
		Vector2 center = GetCenterPositionFromCoordinates(x, y);
		Vector3 fromPos = new Vector3(center.x, center.y, -5000) + originOffset;
		Vector3 posDiff = new Vector3(diff.x, diff.y, 0) * HEX_X_DIFF * width * 2.0f;
		triggerEffectFromTo(delay, fromPos, fromPos + posDiff, HEX_X_DIFF / TILE_REMOVE_DELAY);
		triggerEffectFromTo(delay, fromPos, fromPos - posDiff, HEX_X_DIFF / TILE_REMOVE_DELAY);
	}

	protected void triggerEffectFromTo(float delay, Vector3 fromPos, Vector3 toPos, float velocity)
	{
		TriggerEffectStruct triggerEffectStruct = new TriggerEffectStruct();
		triggerEffectStruct.fromPos = fromPos;
		triggerEffectStruct.toPos = toPos;
		// The travel time comes from distance over velocity, so velocity must be non-zero.
		triggerEffectStruct.time = (toPos - fromPos).magnitude / velocity;

		ThreadsafeTimer.Add(boardCont).Later(delay, triggerEffectFromToCallback, triggerEffectStruct);
	}

	/// <summary>
	/// The fireball is built only when the timer fires. Its particle systems are gathered first. It
	/// is then deactivated, placed, reactivated and played, so it starts at fromPos, and the tween
	/// destroys it on arrival.
	/// </summary>
	private void triggerEffectFromToCallback(object o)
	{
		TriggerEffectStruct triggerEffectStruct = (TriggerEffectStruct)o;

		GameObject lineAdd = Instantiate(Resources.Load("FireballParticleSystem")) as GameObject;
		ParticleSystem[] particles = lineAdd.GetComponentsInChildren<ParticleSystem>();
		Utils.ObjectActive(lineAdd, false);
		lineAdd.transform.parent = effectsCont.transform;
		lineAdd.transform.localPosition = triggerEffectStruct.fromPos;
		Utils.ObjectActive(lineAdd, true);
		foreach(ParticleSystem particle in particles)
		{
			particle.Play();
		}
		pTween.AddTween(lineAdd, pTweenParams.Build3(triggerEffectStruct.fromPos, triggerEffectStruct.toPos, triggerEffectStruct.time, pEasing.EaseType.linear, "ptuLocalPosition", "ptcDestroy"));
	}

	/// <summary>
	/// A delay of zero or less plays the disappear effect at once. Otherwise it is scheduled on the
	/// board's timer.
	/// </summary>
	protected void triggerTileDestroy(float delay, int x, int y)
	{
		if(delay > 0)
		{
			ThreadsafeTimer.Add(boardCont).Later(delay, delegate (object o)
			                                                     {
				TriggerTileChangeEffect(x, y);
			});
		}
		else
		{
			TriggerTileChangeEffect(x, y);
		}
	}

	public GameObject TriggerTileChangeEffect(int x, int y)
	{
		return triggerDisappearEffect(x, y);
	}

	protected GameObject triggerDisappearEffect(int x, int y)
	{
		return matchEffectImpl(x, y, false);
	}

	protected GameObject triggerMatchEffect(int x, int y)
	{
		return matchEffectImpl(x, y, true);
	}

	/// <summary>
	/// The match and disappear effects share this setup and differ only in whether the circle is
	/// shown. The object is kept inactive until it is parented and positioned.
	/// </summary>
	protected GameObject matchEffectImpl(int x, int y, bool showCircle)
	{
		Vector2 center = GetCenterPositionFromCoordinates(x, y);
		
		GameObject matchRemoving = Instantiate(Resources.Load("MatchEffect")) as GameObject;
		MatchEffectScript effect = matchRemoving.GetComponent<MatchEffectScript>();
		effect.circleEnabled = showCircle;
		Utils.ObjectActive(matchRemoving, false);
		matchRemoving.transform.parent = effectsCont.transform;
		matchRemoving.transform.localPosition = new Vector3(center.x, center.y, -5000);
		Utils.ObjectActive(matchRemoving, true);

		return matchRemoving;
	}

	/// <summary>
	/// Uses the same setup as matchEffectImpl with a different prefab, and always shows the circle.
	/// </summary>
	protected GameObject removeOilEffect(int x, int y)
	{
		Vector2 center = GetCenterPositionFromCoordinates(x, y);

		GameObject matchRemoving = Instantiate(Resources.Load("RemoveOilEffect")) as GameObject;
		MatchEffectScript effect = matchRemoving.GetComponent<MatchEffectScript>();
		effect.circleEnabled = true;
		Utils.ObjectActive(matchRemoving, false);
		matchRemoving.transform.parent = effectsCont.transform;
		matchRemoving.transform.localPosition = new Vector3(center.x, center.y, -5000);
		Utils.ObjectActive(matchRemoving, true);

		return matchRemoving;
	}
}
