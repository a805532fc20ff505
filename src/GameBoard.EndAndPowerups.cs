/*
 * Ends a level in its win, loss and stuck cases, reshuffles the board when no match is left, runs
 * the end-of-level bonus sequence, and applies queued powerups. Losses and the level-done screen
 * set the game state, record the try and send a WindowEvent. Wins pass through initFinalSplash,
 * checkFinalSplash and doFinalSplash. doFinalSplash calls itself again through a shuffle callback
 * until the turns or the eligible tiles run out, and then finalSplashFinalEffect clears the board.
 * Powerups are taken one at a time from powerupsQueue by checkPowerups, and the picked target is
 * kept in powerContTarget.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class GameBoard : GameBoardBase, IEventListener
{
	/// <summary>
	/// Ends the level when a collect goal can no longer be met or a bubble was lost. An unfinished
	/// anemone goal with no anemone left on the board or inside any cage or fishbowl counts as
	/// missing. That case wins over bubbleLost when both apply.
	/// </summary>
	protected void checkOutOfResources()
	{
		bool hasNoMoreAnemones = false;
		int numMissingAnemones = 0;

		if (level.victoryConditionType == Constants.VICTORY_CONDITION_COLLECT)
		{
			foreach(VictoryConditionCollectParam collectParam in victoryConditions.collect)
			{
				if (collectParam.current < collectParam.max)
				{
					if (collectParam.id == Constants.MAIN_TILE_OBJECT_ANEMONE)
					{
		                // Cages and fishbowls are looked at only when no free anemone is left,
		                // because they may still hold one that can be freed.
		                var numAnemones = GetMainObjectsById(Constants.MAIN_TILE_OBJECT_ANEMONE, true).Count;

		                if (numAnemones <= 0)
		                {
		                	foreach(MainObject obj in getAllMobs(true))
		                	{
		                		if (obj.Id == Constants.MAIN_TILE_OBJECT_CAGE ||
		                			obj.Id == Constants.MAIN_TILE_OBJECT_FISHBOWL)
		                		{
		                			if (obj.Mob.GetInnerId() == Constants.MAIN_TILE_OBJECT_ANEMONE)
		                			{
		                				numAnemones++;
		                				// One caged anemone is enough to keep the goal reachable,
		                				// so the search stops at the first one.
		                				break;
		                			}
		                		}
		                	}
		                }

						if (numAnemones <= 0)
						{
							hasNoMoreAnemones = true;
							// Tells the window how many are still missing: for example, max 10 and
							// current 7 gives 3.
							numMissingAnemones = collectParam.max - collectParam.current;
							// Leaves the loop over goals, so the first unreachable anemone goal
							// decides the count.
							break;
						}
					}
				}
			}
		}

		WindowEvent windowEvent = null;
		
		if (hasNoMoreAnemones)
		{
			windowEvent = new WindowEvent("NoPossibleTurns", "Show", level.id, numMissingAnemones, 0, 0);
			windowEvent.category = "Anemones";
		}
		else if (bubbleLost)
		{
			windowEvent = new WindowEvent("NoPossibleTurns", "Show", level.id, 0, 0, 0);
			windowEvent.category = "Bubbles";
		}

		// The state is set to Done and the try is recorded before the event is sent, so listeners
		// already see the ended game.
		if (windowEvent != null)
		{
			currentState = GameState.Done;
			hasEnded = true;
			updateCurrentTry();
			EventManager.Instance.TriggerEvent(windowEvent);
		}
	}

	/// <summary>
	/// Turns ran out: the game ends and the victory conditions go with the window so it can show
	/// how far each goal got.
	/// </summary>
	protected void onOutOfTurns()
	{
		currentState = GameState.Done;
		hasEnded = true;
		updateCurrentTry();
		WindowEvent windowEvent = new WindowEvent("OutOfTurns", "Show", 0, 0, 0, 0);
		windowEvent.obj = victoryConditions;
		EventManager.Instance.QueueEvent(windowEvent);
	}

	/// <summary>
	/// Runs callback at once when the board still has a match. Otherwise it shuffles until a match
	/// exists, animates the moved tiles and hands callback to the state machine through
	/// stateCallback. If no shuffle helps, the game ends as stuck.
	/// </summary>
	private void shouldReorder(Action callback)
	{
		if (canBoardBeMatched())
		{
			callback();
		}
		else
		{
			bool reorderSuccess = false;
			var movedTiles = new List<MainTile>();
			
			// Caps the shuffle attempts, so a board that can never be matched still ends.
			var maxTries = 100;

			for (var i = 0; i < maxTries; i++)
			{
				// Each attempt moves every eligible tile, so the list from the last attempt holds
				// all the tiles that need animating.
				movedTiles = reorderTiles();

				if (canBoardBeMatched())
				{
					reorderSuccess = true;
					break;
				}
				else
				{
					// An empty list means no tile can be shuffled, and further attempts would
					// change nothing.
					if (movedTiles.Count <= 0)
						break;
				}
			}

			if (reorderSuccess)
			{
				EventManager.Instance.QueueEvent(new WindowEvent("NoTurnsPossibleShuffling", "Show", 0, 0, 0, 0));

				var minShakeTime = 1.3f;
				var maxShakeTime = 1.8f;

				// Each tile starts its fly-in after a random delay of 1.3 to 1.8 seconds, so the
				// tiles move in a staggered way rather than all at once.
				foreach (var tile in movedTiles)
				{
					ThreadsafeTimer.Add(boardCont).Later(Utils.GetRandomFloat(minShakeTime, maxShakeTime), reorderTileCallback, tile);
				}

				// While the state is Animate, the board waits, and after timeLeft it moves to
				// Callback, where the stored callback is run.
				this.currentState = GameState.Animate;
				this.nextState = GameState.Callback;

				this.timeLeft = 2;

				this.stateCallback = callback;
			}
			else
			{
				EventManager.Instance.TriggerEvent(new WindowEvent("NoPossibleTurns", "Show", level.id, 0, 0, 0));
				this.currentState = GameState.Done;

				hasEnded = true;
				updateCurrentTry();
				// The second argument is passed as true here, and the reason is logged as "stuck".
				sendAnalyticsLevelFailed("stuck", true);
			}
		}
	}

	/// <summary>
	/// Timer callback for one shuffled tile; obj is the MainTile passed in by shouldReorder. It
	/// grows the tile to 1.4 times its size, flies it along a bent path to its new target, shrinks
	/// it back, and then places it logically.
	/// </summary>
	private void reorderTileCallback(object obj)
	{
		var tile = (MainTile)obj;

		var animScaleMax = 1.4f;
		var animScaleTime = 0.3f;

		var tileBoardObj = tile.Object.BoardObj;

		var tileAnimQueue = pQueue.AddQueue(tileBoardObj, false);
        
        tileAnimQueue.AddTween(tileBoardObj, pTweenParams.BuildF(1f, animScaleMax, animScaleTime, pEasing.EaseType.easeOutSine, pTweenType.ptuLocalScale), animScaleTime);
        
        tile.Object.SwitchStateMatchable(MatchableScript.AnimState.Fall, false);

        triggerMatchEffect(tile.X, tile.Y);

        var targetPos = new Vector3(tile.Object.TargetX, tile.Object.TargetY, -2000);
        
        var startPosition = tile.Object.BoardObj.transform.localPosition;
        // The start depth is set to the target depth of -2000, so the path through the middle
        // point does not change depth on the way.
        startPosition.z = targetPos.z;

        tile.Object.BoardObj.transform.localPosition = startPosition;

        // A random offset bends the path, so the tile seems to shake loose before it settles.
        var shakeOffset = Utils.GetVectorFromRandom(ui.collectAnimationEffectDiff);

        var midPosition = startPosition + shakeOffset;

        var inOutTime = 1f;

        tileAnimQueue.AddTween(tileBoardObj,
            pTweenParams.Build(new List<Vector3>(){startPosition, midPosition, targetPos}, 10, inOutTime, pEasing.EaseType.easeInOutSine, pTweenType.ptuLocalPosition),
            0);

        tileAnimQueue.AddTween(tileBoardObj,
            pTweenParams.BuildF(animScaleMax, 1f, inOutTime, pEasing.EaseType.linear, pTweenType.ptuLocalScale),
            inOutTime);

        // Only after the tweens does the tile get its new current position, is marked stable and
        // drops. This leaves the board logic and the visuals in step.
        tileAnimQueue.AddFunction(
            delegate()
            {
				tile.Object.SetCurrentPosition(tile.Object.TargetX, tile.Object.TargetY);
				tile.Object.IsStable = true;
				tile.Object.Drop();
            },
            0);
	}

	/// <summary>
	/// Shuffles every matchable or ink tile that can be matched and removed, in place. The hex
	/// positions of those tiles are kept as targets in bottom-up order, and each target gets a
	/// random tile that has not been used yet. Both lists have the same length, so every collected
	/// tile moves exactly once. The result is empty when nothing qualifies.
	/// </summary>
	protected List<MainTile> reorderTiles()
	{
		var thisTiles = new List<MainTile>();

		foreach (HexTile tile in hexBoard.GetTilesFromBottom())
		{
			var mainTile = GetMainTile(tile.X, tile.Y);

			if (canTileBeMatched(mainTile) && canTileBeRemoved(mainTile, false))
			{
				if (mainTile.Object.Id == Constants.MAIN_TILE_OBJECT_MATCHABLE ||
					mainTile.Object.Id == Constants.MAIN_TILE_OBJECT_MATCHABLE_INK)
				{
					thisTiles.Add(mainTile);
				}
			}
		}

		var finalTiles = new List<HexTile>();
		
		foreach(MainTile tile in thisTiles)
		{
			finalTiles.Add(tile.Hex);
		}

		var movedTiles = new List<MainTile>();

		while (finalTiles.Count > 0 && thisTiles.Count > 0)
		{
			var finalTile = finalTiles[0];

			finalTiles.RemoveAt(0);

			var thisTile = Utils.GetRandomItemAndRemove(thisTiles);

			moveTileTo(thisTile, finalTile.X, finalTile.Y, false);

			movedTiles.Add(thisTile);
		}

		return movedTiles;
	}

	/// <summary>
	/// Breadth-first flood fill from originalTile over neighbours that can be matched and match it.
	/// originalTile is always element 0, and the tiles are listed in the order they were found, so
	/// elements 1 and 2 are its nearest group members.
	/// </summary>
	protected List<MainTile> getMatchedGroup(MainTile originalTile)
	{
		// The visited map stops a tile reached by two paths from being counted twice.
		var visitedTiles = new Dictionary<MainTile, bool>(){{originalTile, true}};
		var pendingTiles = new List<MainTile>(){originalTile};
		var matchedTiles = new List<MainTile>(){originalTile};

		while (pendingTiles.Count > 0)
		{
			var loopTile = pendingTiles[0];
			pendingTiles.RemoveAt(0);

			var neighbors = loopTile.Hex.GetNeighbors(null, true);

			foreach (var neighbor in neighbors)
			{
				var neighborTile = GetMainTile(neighbor.X, neighbor.Y);

				if (canTileBeMatched(neighborTile) && doMatchTilesMatch(neighborTile, originalTile) && !visitedTiles.ContainsKey(neighborTile))
				{
					matchedTiles.Add(neighborTile);
					pendingTiles.Add(neighborTile);
					visitedTiles[neighborTile] = true;
				}
			}
		}

		return matchedTiles;
	}

	/// <summary>
	/// Same flood fill as getMatchedGroup but it keeps only a count, so no list is built when the
	/// size alone is needed.
	/// </summary>
	protected int getMatchedGroupCount(MainTile originalTile)
	{
		var visitedTiles = new Dictionary<MainTile, bool>(){{originalTile, true}};
		var pendingTiles = new List<MainTile>(){originalTile};
		var matchedTiles = 1;

		while (pendingTiles.Count > 0)
		{
			var loopTile = pendingTiles[0];
			pendingTiles.RemoveAt(0);

			var neighbors = loopTile.Hex.GetNeighbors(null, true);

			foreach (var neighbor in neighbors)
			{
				var neighborTile = GetMainTile(neighbor.X, neighbor.Y);

				if (canTileBeMatched(neighborTile) && doMatchTilesMatch(neighborTile, originalTile) && !visitedTiles.ContainsKey(neighborTile))
				{
					matchedTiles += 1;
					pendingTiles.Add(neighborTile);
					visitedTiles[neighborTile] = true;
				}
			}
		}

		return matchedTiles;
	}

	/// <summary>
	/// Reports whether any tile that can be matched and removed starts a group of at least
	/// MIN_MATCH_TILES. It returns on the first such group, scanning bottom-up.
	/// </summary>
	protected bool canBoardBeMatched()
	{
		foreach (HexTile hex in hexBoard.GetTilesFromBottom())
		{
			var tile = GetMainTile(hex.X, hex.Y);

			if (canTileBeMatched(tile) && canTileBeRemoved(tile, false))
			{
				var matchedTiles = getMatchedGroup(tile);

				if (matchedTiles.Count >= MIN_MATCH_TILES)
				{
					if (matchedTiles.Count == MIN_MATCH_TILES)
					{
						// originalTile was already checked as removable, so only the two other
						// members found by the flood fill are tested here.
						var firstTile = matchedTiles[1];
						var secondTile = matchedTiles[2];

						// If board contains 3 match tiles that can't be removed, act like there are no matches
						if (!canTileBeRemoved(firstTile, false) && !canTileBeRemoved(secondTile, false))
						{
							continue;
						}
					}

					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Starts the end-of-level bonus. Effect tiles taken from GetTilesFromBottom are kept. Effect
	/// tiles found only by GetAllTilesFromBottom lose their effect.
	/// </summary>
	protected void initFinalSplash()
	{
		var tiles = new List<MainTile>();

		foreach (HexTile hex in hexBoard.GetTilesFromBottom())
		{
			var mainTile = GetMainTile(hex.X, hex.Y);

			if (mainTile != null && canTileBeMatched(mainTile))
			{
				if (mainTile.Object.EffectType != MainObject.ObjectEffect.None)
				{
					tiles.Add(mainTile);
				}
			}
		}

		foreach (HexTile hex in hexBoard.GetAllTilesFromBottom())
		{
			var mainTile = GetMainTile(hex.X, hex.Y);

			if (mainTile != null && canTileBeMatched(mainTile))
			{
				if (mainTile.Object.EffectType != MainObject.ObjectEffect.None)
				{
					// Contains is a linear search on the list. It decides which effect tiles are
					// left out, and those have their effect cleared.
					if (!tiles.Contains(mainTile))
					{
						mainTile.Object.ClearEffect();
					}
				}
			}
		}

		// Clear all tiles that currently have an effect, and are not available for doing finalsplash
		// Then shuffle all availiable tiles, so the ones with an effect will be on top, then call checkfinalsplash to activate them
		if (tiles.Count > 0)
		{
			initShuffleSimple(tiles, true, checkFinalSplash, null);
		}
		else
		{
			checkFinalSplash();
		}
	}

	/// <summary>
	/// With turns left and tiles eligible for an effect, the FinalSplash window is queued.
	/// Otherwise the bonus goes straight to doFinalSplash, which then runs the closing effect.
	/// </summary>
	protected void checkFinalSplash()
	{
		if (turnsLeft > 0 && getAllTilesAvailableForEffect().Count > 0)
		{
			EventManager.Instance.QueueEvent(new WindowEvent("FinalSplash", "Show", 0, 0, 0, 0));
		}
		else
		{
			doFinalSplash();
		}
	}

	/// <summary>
	/// Spawns one trigger particle under effectsCont, tints it and flies it from origin to target
	/// in time seconds, and then stops its emission. The middle point is the plain midpoint, so the
	/// path is a straight line.
	/// </summary>
	protected GameObject createFinalSplashTriggerAndMove(Vector3 origin, Vector3 target, float time, Color color)
	{
		var triggerObj = UnityEngine.Object.Instantiate(Resources.Load("EffectTriggerSmallFinal")) as GameObject;

		triggerObj.transform.parent = effectsCont.transform;
		triggerObj.transform.localPosition = origin;

		var trigger = triggerObj.GetComponent<EffectTriggerScript>();

		trigger.SetColor(color, -1, -1);

		var mid = (origin + target) * 0.5f;

		var triggerAnim = pQueue.AddQueue(triggerObj, false);

		triggerAnim.AddTween(triggerObj, pTweenParams.Build(new List<Vector3>(){origin, mid, target}, 10, time, pEasing.EaseType.easeInSine, pTweenType.ptuPosition), time);

		triggerAnim.AddFunction(
			delegate(object obj)
			{
				trigger.StopEmission();
			}, null, 0f);

		AudioMgr.Instance.PlaySound("flashy_drop", 1, 0f);

		return triggerObj;
	}

	protected List<MainTile> getAllTilesAvailableForEffect()
	{
		var tiles = new List<MainTile>();

		foreach (HexTile hex in hexBoard.GetTilesFromBottom())
		{
			var mainTile = GetMainTile(hex.X, hex.Y);

			if (initEffectTileEligible(mainTile))
			{
				tiles.Add(mainTile);
			}
		}

		return tiles;
	}

	/// <summary>
	/// Keeps only the tiles that share neither the column nor the row with the last pick: with last
	/// (3,5), (3,7) and (4,5) are dropped and (4,6) is kept.
	/// </summary>
	protected List<MainTile> filterPriorityTiles(List<MainTile> priorityTiles, int lastX, int lastY)
	{
		var tiles = new List<MainTile>();

		foreach (MainTile tile in priorityTiles)
		{
			if (tile.X != lastX && tile.Y != lastY)
			{
				tiles.Add(tile);
			}
		}

		return tiles;
	}

	/// <summary>
	/// One round of the bonus: it spends up to three remaining turns, each on a Cross effect for a
	/// chosen tile, and then shuffles those tiles with itself as the callback. The rounds repeat
	/// until turnsLeft is 0 or no tile is eligible, and then the closing effect runs.
	/// </summary>
	protected void doFinalSplash()
	{
		var allTiles = getAllTilesAvailableForEffect();

		// priorityTiles starts as a copy of allTiles, so the count check below just asks whether
		// any tile is eligible.
		var priorityTiles = new List<MainTile>(allTiles);

		if (turnsLeft > 0 && (allTiles.Count > 0 || priorityTiles.Count > 0))
		{
			// Need to have Glitter Objects
			if (glitterObjs.Count == 0 && hexTileBgs.Count > 0)
			{
				// Add Glitter Effect
				foreach (Vector3 position in hexTileBgs)
				{
					var glitterObj = UnityEngine.Object.Instantiate(Resources.Load("HexTileGlitter")) as GameObject;

					glitterObj.transform.parent = bgCont.transform;
					glitterObj.transform.localPosition = position + new Vector3(0, 0, 500);

					glitterObjs.Add(glitterObj);
				}
			}

			var maxTiles = 3;

			var numTriggerMoveTime = isFinalSplashFast ? 0.2f : 0.5f;

			// For example, 5 turns and 10 tiles give 3 tiles this round, then 2 next round, once
			// the queued functions have taken the turns. turnsLeft itself is lowered only inside
			// the queued delegate, not during this selection.
			var numTilesToActivate = Mathf.Min(turnsLeft, maxTiles);
			numTilesToActivate = Mathf.Min(numTilesToActivate, allTiles.Count);

			var selectedTiles = new List<MainTile>();
			var triggerObjects = new List<GameObject>();

			var triggerAnimQueue = pQueue.AddQueue(mainTileCont, false);

			for (int i = 0; i < numTilesToActivate; i++)
			{
				MainTile mainTile = null;

				// Every pick removes exactly one tile from allTiles, and priorityTiles is always a
				// subset of it. So capping the count at allTiles.Count keeps both random picks
				// from running out.
				if (priorityTiles.Count > 0)
				{
					mainTile = Utils.GetRandomItemAndRemove(priorityTiles);
					
					// Drop all tiles on the same row or column
					allTiles.Remove(mainTile);
					priorityTiles = filterPriorityTiles(priorityTiles, mainTile.X, mainTile.Y);
				}
				else
				{
					mainTile = Utils.GetRandomItemAndRemove(allTiles);
				}

				selectedTiles.Add(mainTile);

				var center = GetCenterPositionFromCoordinates(mainTile.X, mainTile.Y);
				var tilePosition = getWorldPosition(new Vector3(center.x, center.y, -1000));

				var originPosition = ui.GetTurnsPosition();

				// Create Trigger Object
				// Animate to Matched Tile
				var newTrigger = new FinalSplashTriggerStruct();
				newTrigger.origin = originPosition;
				newTrigger.target = tilePosition;
				newTrigger.time = numTriggerMoveTime;

				// The trigger data goes in as the delegate's argument, so each queued step uses
				// its own origin and target rather than the loop's last values.
				triggerAnimQueue.AddFunction(
					delegate(object obj)
					{
						var queuedTrigger = (FinalSplashTriggerStruct)obj;

						// Each activated tile costs one turn, shown as a count-down on the turns
						// display.
						turnsLeft -= 1;
						ui.AnimateTurns();

						updateUI(true);

						triggerObjects.Add(createFinalSplashTriggerAndMove(queuedTrigger.origin, queuedTrigger.target, queuedTrigger.time, new Color(1f, 0.26f, 0.2f)));
					}, newTrigger, numTriggerMoveTime / 2);

				triggerAnimQueue.AddFunction(
					delegate(object obj)
					{
						var splashTile = (MainTile)obj;						
						initEffectDo(splashTile, MainObject.ObjectEffect.Cross);
					}, mainTile, numTriggerMoveTime / 2);
			}

			triggerAnimQueue.AddFunction(
				delegate()
				{
					// Once all the triggers in this round are queued, the selected tiles are
					// shuffled and the next round starts from the shuffle callback.
					initShuffleSimple(selectedTiles, true, doFinalSplash, null);
				}, 0);
		}
		else
		{
			finalSplashFinalEffect();
		}
	}

	/// <summary>
	/// Ends the bonus. It plays the sound at 0.5 s and stops the glitter particles. At 0.7 s it
	/// clears the background and sends every board piece flying toward splashPos. At 2 s it queues
	/// LevelCompleted.
	/// </summary>
	protected void finalSplashFinalEffect()
	{
		var splashPos = ui.GetFinalSplashPosition();

		// Pulls the target 100 units toward the front.
		splashPos += new Vector3(0, 0, -100);

		var splashObj = UnityEngine.Object.Instantiate(Resources.Load("FinalSplashEffect")) as GameObject;

		splashObj.transform.parent = ui.finalSplashCont.transform;
		splashObj.transform.localPosition = Vector3.zero;

		var delayTime = 0.7f;
		var splashFullTime = 3f;

		var acceleration = 50f;
		var acceleration2 = 100f;

		var maxVelocity = 120f;
		var maxVelocity2 = 180f;

		ThreadsafeTimer.Add(boardCont).Later(0.5f,
			delegate(object obj)
			{
				AudioMgr.Instance.PlaySound("final_splash", 1, 0f);
			}, null);

		foreach(var glitterObj in glitterObjs)
		{
			foreach (var emitter in glitterObj.GetComponentsInChildren<ParticleSystem>())
			{
				emitter.enableEmission = false;
				emitter.emissionRate = 0;
			}
		}

		ThreadsafeTimer.Add(boardCont).Later(delayTime,
			delegate(object obj)
			{
				// The splash position comes in as the timer argument, boxed, and is unboxed here.
				var pos = (Vector3)obj;

				foreach(var bottomArrow in bottomArrows)
				{
					bottomArrow.Value.Hide(true);
				}

				float animTime;

				if (isBoardTall)
				{
					animTime = 0.6f;

					// Tall boards fade the background instead of shrinking it: both batchers get a
					// vertex-colour blending shader, and their mesh colour tweens from full alpha
					// to zero over 0.6 s.
					var bgMaterial = bgBatcher.GetComponent<MeshRenderer>().material;

					var shader = Shader.Find("tk2d/BlendVertexColor");

					bgBatcherBg.GetComponent<MeshRenderer>().material.shader = shader;
					bgMaterial.shader = shader;
					
					pTween.AddTween(bgBatcher.gameObject, pTweenParams.BuildC(new Color(1f, 1f, 1f, 1f), new Color(1f, 1f, 1f, 0f), animTime, pEasing.EaseType.easeOutSine, pTweenType.ptuMeshColor));
					pTween.AddTween(bgBatcherBg.gameObject, pTweenParams.BuildC(new Color(1f, 1f, 1f, 1f), new Color(1f, 1f, 1f, 0f), animTime, pEasing.EaseType.easeOutSine, pTweenType.ptuMeshColor));
				}
				else
				{
					animTime = 1.6f;

					pTween.AddTween(bgBatcher.gameObject, pTweenParams.BuildF(1f, 0f, animTime, pEasing.EaseType.easeInSine, pTweenType.ptuLocalScale));
					// Moving by the mesh bounds centre while scaling to 0 makes the background
					// collapse onto its visual centre rather than onto its pivot.
					pTween.AddTween(bgBatcher.gameObject, pTweenParams.Build3(bgBatcher.transform.localPosition, bgBatcher.transform.localPosition + bgBatcher.GetComponent<MeshFilter>().mesh.bounds.center, animTime, pEasing.EaseType.easeInSine, pTweenType.ptuLocalPosition));

					pTween.AddTween(bgBatcherBg.gameObject, pTweenParams.BuildF(1f, 0f, animTime, pEasing.EaseType.easeInSine, pTweenType.ptuLocalScale));
					pTween.AddTween(bgBatcherBg.gameObject, pTweenParams.Build3(bgBatcherBg.transform.localPosition, bgBatcherBg.transform.localPosition + bgBatcherBg.GetComponent<MeshFilter>().mesh.bounds.center, animTime, pEasing.EaseType.easeInSine, pTweenType.ptuLocalPosition));
				}

				// Main, background and foreground pieces on every hex each get a FinalSplashItem,
				// with a random acceleration from 50 to 100 and a maximum speed from 120 to 180,
				// so they scatter unevenly. Any mist on the hex is hidden.
				foreach (HexTile hex in hexBoard.GetAllTilesFromBottom())
				{
					var tile = GetMainTile(hex.X, hex.Y);

					if (tile != null && tile.Object != null && tile.Object.BoardObj != null)
					{
						tile.Object.SwitchStateMatchable(MatchableScript.AnimState.Matched, false);
						tile.Object.SwitchStateGeneric(GenericObjectScript.AnimState.Matched, false);
					
						tile.Object.BoardObj.AddComponent<FinalSplashItem>().Init(pos, Utils.GetRandomFloat(acceleration, acceleration2), Utils.GetRandomFloat(maxVelocity, maxVelocity2));
					}
					
					tile = GetBgTile(hex.X, hex.Y);

					if (tile != null && tile.Object != null && tile.Object.BoardObj != null)
					{
						tile.Object.BoardObj.AddComponent<FinalSplashItem>().Init(pos, Utils.GetRandomFloat(acceleration, acceleration2), Utils.GetRandomFloat(maxVelocity, maxVelocity2));
					}

					tile = GetFgTile(hex.X, hex.Y);

					if (tile != null && tile.Object != null && tile.Object.BoardObj != null)
					{
						tile.Object.BoardObj.AddComponent<FinalSplashItem>().Init(pos, Utils.GetRandomFloat(acceleration, acceleration2), Utils.GetRandomFloat(maxVelocity, maxVelocity2));
					}

					var mist = get2dArrayMS(mistTiles, hex.X, hex.Y);

					if (mist != null)
					{
						mist.Hide(true);
					}
				}
			}, splashPos);

		// splashFullTime - 1 sets the LevelCompleted window to 2 s after the start, while the
		// pieces are still flying.
		ThreadsafeTimer.Add(boardCont).Later(splashFullTime - 1,
			delegate(object obj)
			{
				EventManager.Instance.QueueEvent(new WindowEvent("LevelCompleted", "Show", level.id, 0, 0, 0));
			}, null);
	}

	protected void finalSplashFinish()
	{
		EventManager.Instance.QueueEvent(new WindowEvent("LevelCompleted", "Show", level.id, 0, 0, 0));
	}

	/// <summary>
	/// Turns the percent into a star count, rounded down and at least 1: 235 gives 2, and 99 gives
	/// 1.
	/// </summary>
	protected int levelDoneGetStars(int percent)
	{
		return Mathf.Max(Mathf.FloorToInt(((float)percent) / 100), 1);
	}

	/// <summary>
	/// The value from GameUtils.GetLevelStars is scaled by 100, rounded and then raised to at least
	/// 100: 2.35 gives 235.
	/// </summary>
	private int levelDoneGetPercent(int score)
	{
		return Mathf.Max(Mathf.RoundToInt(GameUtils.GetLevelStars(level, score) * 100), 100);
	}

	/// <summary>
	/// Queues the level-done window with score, percent and stars, reports the same data to
	/// analytics, and marks the level's tutorial done when a tutorial is present.
	/// </summary>
	protected void levelDoneWindow()
	{
		var windowEvent = new WindowEvent("LevelDone", "Show", true, level.id, 0);

		var levelDoneInfo = new LevelDoneWindowScript.LevelDoneInfo();
		levelDoneInfo.levelId = level.id;
		levelDoneInfo.score = score;
		levelDoneInfo.percent = levelDoneGetPercent(score);
		levelDoneInfo.stars = levelDoneGetStars(levelDoneInfo.percent);

		windowEvent.obj = levelDoneInfo;

		EventManager.Instance.QueueEvent(windowEvent);

		sendAnalyticsLevelDone(levelDoneInfo);

		if (tutorial != null)
		{
			GameManager.Instance.SetTutorialDone(level.id);
		}

	}

	/// <summary>
	/// Takes the next queued powerup and shows its container in Manual state, with onDoPowerup as
	/// the callback. initPowerup calls back here when it finds no target, so an empty queue is what
	/// finally gives play back.
	/// </summary>
	protected void checkPowerups()
	{
		if (powerupsQueue.Count > 0)
		{
			this.currentState = GameState.Manual;
			this.nextState = GameState.Play;

			var powerupId = powerupsQueue[0];

			powerupsQueue.RemoveAt(0);

			var powerupObj = UnityEngine.Object.Instantiate(Resources.Load("PowerupCont")) as GameObject;

			powerupObj.transform.parent = ui.powerupCont.transform;
			powerupObj.transform.localPosition = Vector3.zero;

			powerContScript = powerupObj.GetComponent<PowerupContScript>();

			powerContScript.Init(powerupId, onDoPowerup, shakeCont);
			powerContScript.Show();
		}
		else
		{
			Utils.DebugLog("checkPowerups done");
			this.currentState = GameState.Play;
		}
	}

	/// <summary>
	/// A tile the player has selected becomes the powerup's target, and the selection is then
	/// removed. Without a selection, initPowerup picks a target itself.
	/// </summary>
	protected void onDoPowerup(int powerupId)
	{
		if (hexSelection != null)
		{
			initPowerup(powerupId, new Point(hexSelection.x, hexSelection.y));
			removeHexSelection(true, false);
		}
		else
		{
			initPowerup(powerupId);
		}
	}

	/// <summary>
	/// Aims a powerup and flies its container to the target. Turn powerups need no tile. Other
	/// powerups without a point get one picked automatically. When no tile is eligible, the powerup
	/// is dropped and the queue moves on.
	/// </summary>
	protected void initPowerup(int powerupId, Point point = null)
	{
		if (point == null && powerupId != Constants.POWERUP_TURNS3_BOOSTER && powerupId != Constants.POWERUP_TURNS5 && powerupId != Constants.POWERUP_TURNS_WHEEL)
		{
			var radiusCheck = 2;

			var minRadiusTilesForBigBang = 15;

			var possibleTiles = new List<HexTile>();
			var bigBangTiles = new List<HexTile>();
			var powerupTiles = new List<HexTile>();

			foreach (HexTile tile in hexBoard.GetTilesFromBottom())
			{
				var mainTile = GetMainTile(tile.X, tile.Y);

				if (mainTile != null && initPowerupTileEligible(mainTile))
				{
					powerupTiles.Add(tile);

					var radiusTiles = new List<HexTile>();

					// Counts eligible tiles within two steps. A big-bang candidate also needs all
					// of its direct neighbours and tiles two steps away in the four listed
					// directions, so a blast there lands fully on the board.
					foreach(var radiusTile in tile.GetNeighborsUpToDistance(radiusCheck, null))
					{
						if (initPowerupTileEligible(GetMainTile(radiusTile.X, radiusTile.Y)))
						{
							radiusTiles.Add(radiusTile);
						}
					}

					if (tile.GetNeighbors(null, true).Count == HexTile.NUM_DIRECTIONS &&
						radiusTiles.Count >= minRadiusTilesForBigBang &&
						tile.GetTileInDirection(HexTile.Direction.Top, radiusCheck) != null &&
						tile.GetTileInDirection(HexTile.Direction.Bot, radiusCheck) != null &&
						tile.GetTileInVirtualDirection(HexTile.VirtualDirection.Left, radiusCheck) != null &&
						tile.GetTileInVirtualDirection(HexTile.VirtualDirection.Right, radiusCheck) != null)
					{
						bigBangTiles.Add(tile);
					}

					var numTilesInRadius = 0;

					foreach (var neighbor in tile.GetNeighbors(null, true))
					{
						var neighborTile = GetMainTile(neighbor.X, neighbor.Y);

						if (initPowerupTileEligible(neighborTile) && neighborTile.Param == (mainTile.Param))
						{
							numTilesInRadius += 1;
						}
					}

					// The tile itself plus its same-Param neighbours: two such neighbours give a
					// count of 3, and the tile is kept when this reaches MIN_MATCH_TILES.
					if (numTilesInRadius + 1 >= MIN_MATCH_TILES)
					{
						possibleTiles.Add(tile);
					}
				}
			}

			// These three powerups try tiles in this order: ones that can already form a match,
			// then big-bang spots, then any eligible tile. All other powerups skip the first
			// group.
			if (powerupId == Constants.POWERUP_TRIPLE_ROCKET || powerupId == Constants.POWERUP_TRIPLE_ROCKET_PLACE || powerupId == Constants.POWERUP_CROSS_PLACE)
			{
				// Rockets will priorize added vertical and horizontal bonus
				if (possibleTiles.Count > 0)
				{
					var tile = Utils.GetRandomItem(possibleTiles);

					point = new Point(tile.X, tile.Y);
				}
				else if (bigBangTiles.Count > 0)
				{
					var tile = Utils.GetRandomItem(bigBangTiles);

					point = new Point(tile.X, tile.Y);
				}
				else if (powerupTiles.Count > 0)
				{
					var tile = Utils.GetRandomItem(powerupTiles);

					point = new Point(tile.X, tile.Y);
				}
				else
				{
					powerContScript.Hide();
					checkPowerups();
					// Hides the unused container and moves to the next queued powerup, so a
					// powerup with no target does not stop the queue.
					return;
				}
			}
			else
			{
				point = null;

				if (bigBangTiles.Count > 0)
				{
					var tile = Utils.GetRandomItem(bigBangTiles);

					point = new Point(tile.X, tile.Y);
				}
				else if (powerupTiles.Count > 0)
				{
					var tile = Utils.GetRandomItem(powerupTiles);

					point = new Point(tile.X, tile.Y);
				}
				else
				{
					powerContScript.Hide();
					checkPowerups();
					return;
				}
			}
		}

		var totalTime = 0.5f;
		var parabolicPower = 0.3f;

		var posFrom = powerContScript.transform.position;
		// The middle point lies at 126 degrees from the start, collectAnimationEffectDiff away,
		// and bends the container's flight into an arc.
		var posMid = posFrom + Utils.GetVectorFromAngle(126 * Mathf.Deg2Rad, ui.collectAnimationEffectDiff);
		
		Vector3 posTo;

		if (powerupId == Constants.POWERUP_TURNS3_BOOSTER || powerupId == Constants.POWERUP_TURNS5 || powerupId == Constants.POWERUP_TURNS_WHEEL)
		{
			posTo = ui.GetTurnsPosition();

			parabolicPower = 0.3f;

			// Turn powerups hit the turns display, and the burst there fires halfway through the
			// 0.5 s flight, 1000 units toward the front.
			ThreadsafeTimer.Add(boardCont).Later(totalTime / 2, delegate(object obj)
			{
				addBombEffect(posTo - new Vector3(0, 0, 1000));
			}, null);
		}
		else
		{
			var goalPos = GetCenterPositionFromCoordinates(point.x, point.y);

			posTo = getWorldPosition(new Vector3(goalPos.x, goalPos.y, 0));

			if (powerupId == Constants.POWERUP_POTION_BOOSTER)
			{
				parabolicPower = 0.3f;
			}
		}

		// Fishhooks fan out from the middle point to every matchable tile with the target's Param,
		// and each position is placed 9000 units to the front.
		if (powerupId == Constants.POWERUP_FISHHOOKS)
		{
			// Get all tiles with matching color
			var centerTile = GetMainTile(point.x, point.y);

			var positions = new List<Vector3>();

			foreach (HexTile hex in hexBoard.GetTilesFromBottom())
			{
				var mainTile = GetMainTile(hex.X, hex.Y);

				if (mainTile != null && canTileBeMatched(mainTile) && mainTile.Param == centerTile.Param)
				{
					var centerPos = GetCenterPositionFromCoordinates(hex.X, hex.Y);

					var pos = getWorldPosition(new Vector3(centerPos.x, centerPos.y, -9000));

					positions.Add(pos);
				}
			}

			powerContScript.HideFishhooks(posFrom, posMid, positions, onPowerupDone);
		}
		else
		{
			powerContScript.Hide(totalTime, parabolicPower, new List<Vector3>(){ posFrom, posMid, posTo }, onPowerupDone);
		}

		// Stores the target after the flight has started. It stays null for turn powerups that
		// were given no point.
		powerContTarget = point;
	}
}
