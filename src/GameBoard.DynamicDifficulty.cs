/*
 * Drives adaptive difficulty on a match board and several per-turn board tasks.
 * getDynamicDifficultyParam estimates the player's goal progress with
 * getDynamicDifficultyGoalProgress and compares it with the share of turns used. It then stores a
 * mode (help win, help lose or none) and a rate in dynamicDifficulty.
 * getDynamicDifficultyTileParam reads that mode to pick the matchable type to spawn, weighting
 * types by goal needs and by what getDynamicDifficultyBestTypes finds around the landing spot. The
 * rest maintains Plus bonuses, queued start-up effects, oil on seaweed, scheduled generated items
 * and the end-of-level check.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Com.Knetikcloud.Model;

public partial class GameBoard : GameBoardBase, IEventListener
{
	/// <summary>
	/// Returns goal progress as current points over max points, clamped to 0..1, or -1 when max
	/// ends at 0 or below. Goal counts, board pieces, pending effects and the dynamicDifficulty
	/// running totals all add to the two sums. progressType only picks the weights for on-board
	/// pieces, so the same board earns more credit under help-lose than under help-win. Any other
	/// progressType leaves every factor at 0.
	/// </summary>
	protected float getDynamicDifficultyGoalProgress(int progressType)
	{
		// These weights scale coral, turtle and anemone goals on both current and max, so they
		// change how much a goal counts against other goals without changing its own ratio.
		float valueFish = 2f;			// value for matchables collected  (from guide, 3)
		float valueTurtle = 3f;			// value for 1 turtle  (from guide, 10)
		float valueAnemone = 1.5f;			// value for 1 anemome

		float MATCHABLE_BOARD_LEFT_FACTOR = 0f;
		float CAPTURED_MATCHABLE_FACTOR = 0f;
		float MATCHABLE_BOARD_CONNECTABLE_FACTOR = 0f;
		float MATCHABLE_BOARD_FACTOR = 0f;
		float FISHBOWL_MATCHABLE_BOARD_FACTOR = 0f;
		float CAGE_MATCHABLE_BOARD_FACTOR = 0f;

		// Example: 10 connectable pieces of a goal type give 3 points under help win and 8 under
		// help lose, before capping.
		if (progressType == Constants.DYNAMIC_DIFFICULTY_HELP_WIN)
		{
			MATCHABLE_BOARD_LEFT_FACTOR = 0.15f;
			CAPTURED_MATCHABLE_FACTOR = 0.10f;
			MATCHABLE_BOARD_CONNECTABLE_FACTOR = 0.3f;
			MATCHABLE_BOARD_FACTOR = 0.55f;
			FISHBOWL_MATCHABLE_BOARD_FACTOR = 0.9f;
			CAGE_MATCHABLE_BOARD_FACTOR = 0.55f;
		}
		else if (progressType == Constants.DYNAMIC_DIFFICULTY_HELP_LOSE)
		{
			MATCHABLE_BOARD_LEFT_FACTOR = 0.3f;
			CAPTURED_MATCHABLE_FACTOR = 0.2f;
			MATCHABLE_BOARD_CONNECTABLE_FACTOR = 0.8f;
			MATCHABLE_BOARD_FACTOR = 0.8f;
			FISHBOWL_MATCHABLE_BOARD_FACTOR = 1.5f;
			CAGE_MATCHABLE_BOARD_FACTOR = 0.7f;
		}

		float current = 0f;
		float max = 0f;
		// Rescue levels have no collect list, so these flags switch on the board scan below and
		// tell the spawn choice that goal matchables are generated. This method only ever sets
		// flags to true.
		if (level.victoryConditionType == Constants.VICTORY_CONDITION_RESCUE_MATCHABLES)
		{
			dynamicDifficulty.hasCapturedStatic = true;
			dynamicDifficulty.hasGeneratedMatchablesGoal = true;
		}
		if (level.victoryConditionType == Constants.VICTORY_CONDITION_RESCUE_BUBBLE)
		{
			dynamicDifficulty.hasBubble = true;
			dynamicDifficulty.hasGeneratedMatchablesGoal = true;
		}

		if (level.victoryConditionType == Constants.VICTORY_CONDITION_COLLECT || level.victoryConditionType == Constants.VICTORY_CONDITION_MOVE_ITEMS_DOWN)
		{
			// Each goal adds currentFuture to current and max to max. On-board bonuses go to
			// current only, so they can push current past max, which the final clamp absorbs.
			foreach (VictoryConditionCollectParam item in victoryConditions.collect)
			{
				if (item.id == Constants.MAIN_TILE_OBJECT_MATCHABLE)
				{
					// hasGeneratedMatchablesGoal is set only when the board can spawn the goal
					// type, but hasMatchables is set for every matchable goal.
					if (GetAllMatchableIds().Contains(item.type))
					{
						dynamicDifficulty.hasGeneratedMatchablesGoal = true;
					}
					dynamicDifficulty.hasMatchables = true;
					current += item.currentFuture;
					max += item.max;

					// Fishbowl-produced types are credited for every piece on board, other types
					// only for pieces counted in matchablesOnBoardConnectable. A type in neither
					// gets no board bonus.
					if (dynamicDifficulty.fishbowlGeneratedTypes.Contains(item.type))
					{
						// special case for Fishbowl matchables ~.~
						if (dynamicDifficulty.matchablesOnBoard.ContainsKey(item.type))
						{
							float value = dynamicDifficulty.matchablesOnBoard[item.type] * MATCHABLE_BOARD_FACTOR;			// needs to be capped (type * 5 cells possible overfill)
							value = getGoalMatchableMaxOnBoard(item, value);		// capped
							Utils.DebugLog("Matchables on board: %d, value: %.1f", dynamicDifficulty.matchablesOnBoard[item.type], value);
							current += value;
						}
					}
					else if (dynamicDifficulty.matchablesOnBoardConnectable.ContainsKey(item.type))
					{
						// bonus value for reaching further down
						float value = dynamicDifficulty.matchablesOnBoardConnectable[item.type] * MATCHABLE_BOARD_CONNECTABLE_FACTOR;		// needs to be capped
						value = getGoalMatchableMaxOnBoard(item, value);		// capped
						current += value;
					}
				}
				else if (item.id == Constants.MAIN_TILE_OBJECT_CORAL)
				{
					dynamicDifficulty.hasCorals = true;
					current += item.currentFuture * valueFish;
					max += item.max * valueFish;
				}
				else if (item.id == Constants.MAIN_TILE_OBJECT_TURTLE)
				{
					dynamicDifficulty.hasTurtles = true;
					current += item.currentFuture * valueTurtle;
					max += item.max * valueTurtle;
				}
				else if (item.id == Constants.MAIN_TILE_OBJECT_SHEEP || item.id == Constants.MAIN_TILE_OBJECT_PIG)
				{
					// Sheep, pig, joker and captured-static goals add no points here. Their flags
					// make the board scan below count the matching mobs instead.
					dynamicDifficulty.hasSheep = true;
				}
				else if (item.id == Constants.MAIN_TILE_OBJECT_JOKER_FISH)
				{
					dynamicDifficulty.hasJoker = true;
				}
				else if (item.id == Constants.MAIN_TILE_OBJECT_CAPTURED_MATCHABLE_STATIC)
				{
					dynamicDifficulty.hasCapturedStatic = true;
				}
				else if (item.id == Constants.MAIN_TILE_OBJECT_ANEMONE)
				{
					dynamicDifficulty.hasAnemones = true;
					current += item.currentFuture * valueAnemone;
					max += item.max * valueAnemone;
				}
			}
		}

		if (level.victoryConditionType == Constants.VICTORY_CONDITION_COLLECT ||
			level.victoryConditionType == Constants.VICTORY_CONDITION_MOVE_ITEMS_DOWN ||
			level.victoryConditionType == Constants.VICTORY_CONDITION_RESCUE_MATCHABLES ||
			level.victoryConditionType == Constants.VICTORY_CONDITION_RESCUE_BUBBLE)
		{
			// passed can collect
			List<MainObject.ObjectEffect> effects = new List<MainObject.ObjectEffect>();
			// Effects still waiting in initEffectQueue count the same as effects already on tiles.
			// Only the number of entries matters later.
			foreach (EffectQueue effectQueue in initEffectQueue)
			{
				effects.Add(effectQueue.effect);
			}

			Dictionary<MobBase, bool> mobsChecked = new Dictionary<MobBase, bool>();	// ensure mob is counted once

			foreach (HexTile hexTile in hexBoard.GetTilesFromBottom())
			{
				MainTile mtile = GetMainTile(hexTile.X, hexTile.Y);
				if (mtile != null)
				{
					if (mtile.Object.EffectType != 0)
					{
						effects.Add(mtile.Object.EffectType);
					}

					if (dynamicDifficulty.hasTurtles && mtile.Object.Id == Constants.MAIN_TILE_OBJECT_TURTLE)
					{
						// Turtles on the board add their mob value to current only. Turtle max
						// comes from the goal weights above.
						current += mtile.Object.Mob.GetValue();
					}
					
					// Cages add both their current and max mob values, whatever they hold.
					if (mtile.Object.Id == Constants.MAIN_TILE_OBJECT_CAGE)
					{
						int innerId = mtile.Object.Mob.GetInnerId();
						current += mtile.Object.Mob.GetValue();
						max += mtile.Object.Mob.GetMaxValue();

						// A sheep or pig inside adds height minus its row to max. For example,
						// height 10 and Y 3 add 7.
						if (innerId == Constants.MAIN_TILE_OBJECT_SHEEP || innerId == Constants.MAIN_TILE_OBJECT_PIG)
						{
							// it takes 23 rows to drop some cage stuff, so must consider the position
							max += height - mtile.Y;
						}
					}

					if (mtile.Object.Id == Constants.MAIN_TILE_OBJECT_FISHBOWL)
					{
						int innerId = mtile.Object.Mob.GetInnerId();
						int innerParam = mtile.Object.Mob.GetInnerParam();

						if (innerId == Constants.MAIN_TILE_OBJECT_SHEEP || innerId == Constants.MAIN_TILE_OBJECT_PIG)
						{
							// it takes 23 rows to drop some cage stuff, so must consider the position
							max += height - mtile.Y;
						}

						//innerId y innerParam determine the goal type
						VictoryConditionCollectParam fishbowlGoal = getVictoryConditionCollect(innerId, innerParam);

						// Only a fishbowl holding a matchable that matches a collect goal adds to
						// current. Its value is weighted by the cage factor and capped by the same
						// goal limit as loose pieces.
						if (innerId == Constants.MAIN_TILE_OBJECT_MATCHABLE && fishbowlGoal != null)
						{
							float value = mtile.Object.Mob.GetValue() * CAGE_MATCHABLE_BOARD_FACTOR;
							value = getGoalMatchableMaxOnBoard(fishbowlGoal, value);
							current += value;
						}

					}




					// These mob types count only when their flag was set earlier in this call, so
					// a sheep on a turtle-only level adds nothing.
					if ((dynamicDifficulty.hasSheep && (mtile.Object.Id == Constants.MAIN_TILE_OBJECT_SHEEP || mtile.Object.Id == Constants.MAIN_TILE_OBJECT_PIG)) ||
							(dynamicDifficulty.hasJoker && mtile.Object.Id == Constants.MAIN_TILE_OBJECT_JOKER_FISH) ||
							(dynamicDifficulty.hasCapturedStatic && mtile.Object.Id == Constants.MAIN_TILE_OBJECT_CAPTURED_MATCHABLE_STATIC) ||
							(dynamicDifficulty.hasBubble && mtile.Object.Id == Constants.MAIN_TILE_OBJECT_BUBBLE)
						) {
						if (!mobsChecked.ContainsKey(mtile.Object.Mob))
						{
							mobsChecked[mtile.Object.Mob] = true;
							current += mtile.Object.Mob.GetValue();
							max += mtile.Object.Mob.GetMaxValue();
						}
					}

				}

				// real dirty inefficient way to check fg matters (007/additional)
				mtile = GetFgTile(hexTile.X, hexTile.Y);
				if (mtile != null)
				{
					// Each foreground ice tile adds one to max and nothing to current, so ice left
					// on the board lowers the ratio.
					if (mtile.Object.Id == Constants.FOREGROUND_TILE_OBJECT_ICE)
					{
						max++;
					}
				}
			}

			// Each effect is worth 4 points on bubble levels and 3 on captured-static levels, so
			// five effects on a bubble level add 20. Other levels gain nothing from effects.
			if (dynamicDifficulty.hasBubble)
			{
				foreach (MainObject.ObjectEffect effect in effects)
				{
					current += 4;
				}
			}
			else if (dynamicDifficulty.hasCapturedStatic)
			{
				foreach (MainObject.ObjectEffect effect in effects)
				{
					current += 3;		// 3 would mean the static are captured and exploded up to that point - instead of generating random stuff
				}
			}



			// Left-over captured types earn their on-board count times the factor, capped at half
			// their maxCapturedMatchableValues entry. For example, 30 on board at 0.10 gives 3,
			// capped to 2 when the entry is 4. The indexer throws KeyNotFoundException for a type
			// found on board that has no entry.
			if (dynamicDifficulty.hasBubble)
			{
				foreach (int matchableId in dynamicDifficulty.capturedMatchableTypes)
				{
					if (dynamicDifficulty.matchablesOnBoard.ContainsKey(matchableId))
					{
						float value = dynamicDifficulty.matchablesOnBoard[matchableId] * CAPTURED_MATCHABLE_FACTOR;
						float valueFinalCap = dynamicDifficulty.maxCapturedMatchableValues[matchableId] * 0.5f;
						Utils.DebugLog("Bubble matchable %f ?? %f", value, valueFinalCap);
						if (value > valueFinalCap)
						{
							value = valueFinalCap;
						}

						current += value;
					}
				}
			}
			else
			{
				// Non-bubble levels use MATCHABLE_BOARD_LEFT_FACTOR instead, with the same
				// half-max cap.
				foreach (int matchableId in dynamicDifficulty.capturedMatchableTypes)
				{
					if (dynamicDifficulty.matchablesOnBoard.ContainsKey(matchableId))
					{
						float value = dynamicDifficulty.matchablesOnBoard[matchableId] * MATCHABLE_BOARD_LEFT_FACTOR;
						float valueFinalCap = dynamicDifficulty.maxCapturedMatchableValues[matchableId] * 0.5f;
						Utils.DebugLog("Captured matchable %f ?? %f", value, valueFinalCap);
						if (value > valueFinalCap)
						{
							value = valueFinalCap;
						}
						current += value;
					}
				}
			}
		}
		else if (level.victoryConditionType == Constants.VICTORY_CONDITION_DEFEAT_BOSS)
		{
			// progressCurrent falls toward 0 as the boss is beaten, and checkGameEnd ends the
			// level at 0. So max minus current is the damage done: with 100 max and 60 left, this
			// adds 40 of 100.
			current += (victoryConditions.progressMax - victoryConditions.progressCurrent);
			max += victoryConditions.progressMax;

			List<MainObject.ObjectEffect> effects = new List<MainObject.ObjectEffect>();
			foreach (EffectQueue effectQueue in initEffectQueue)
			{
				effects.Add(effectQueue.effect);
			}
			foreach (HexTile hexTile in hexBoard.GetTilesFromBottom())
			{
				MainTile mtile = GetMainTile(hexTile.X, hexTile.Y);
				if (mtile != null)
				{
					if (mtile.Object.EffectType != 0)
					{
						effects.Add(mtile.Object.EffectType);
					}
				}
			}
			// On boss levels, each pending or on-tile effect adds 2 points.
			foreach (MainObject.ObjectEffect effect in effects)
			{
				current += 2;
			}
		}
		
		// progressDone counts as both done and possible, while each progressGenerate entry widens
		// max only. Example: current 12 and max 20, plus 5 done, give 17/25 = 0.68.
		current += dynamicDifficulty.progressDone;
		max += dynamicDifficulty.progressDone;
		
		foreach (int item in dynamicDifficulty.progressGenerate)
		{
			max += item;
		}
		
		// Both callers treat a negative result as no measure and skip adjusting.
		if (max <= 0)
		{
			return -1f;
		}
		
		Utils.DebugLog("Computing %.1f,%.1f", current, max);

		return Mathf.Clamp01(current / max);
	}

	/// <summary>
	/// Approximates how many tiles an effect reaches from the board size. Cross on a 7x9 board
	/// gives 16, and effects not listed give 0.
	/// </summary>
	protected int getEffectTilesEstimate(MainObject.ObjectEffect effect)
	{
		if (effect == MainObject.ObjectEffect.LineLeft)
		{
			return width;
		}
		else if (effect == MainObject.ObjectEffect.LineTop)
		{
			return height;
		}
		else if (effect == MainObject.ObjectEffect.Cross)
		{
			return width + height;
		}
		else if (effect == MainObject.ObjectEffect.TripleLineLeft)
		{
			return width * 3;
		}
		else if (effect == MainObject.ObjectEffect.TripleLineTop)
		{
			return height * 3;
		}
		return 0;
	}

	/// <summary>
	/// Recomputes dynamicDifficulty.difficulty and difficultyRate. It resets them to no help first,
	/// so an ended or completed level, an early turn or a missing progress measure leaves the board
	/// unadjusted. Below levelDifficulty.tries it chooses help-lose when the player is ahead and
	/// help-win when clearly behind. On later tries it can only set help-win.
	/// </summary>
	protected void getDynamicDifficultyParam()
	{
		dynamicDifficulty.difficulty = Constants.DYNAMIC_DIFFICULTY_NOP;
		dynamicDifficulty.difficultyRate = 0;
		dynamicDifficulty.numGeneratedHelpWin = 0;

		if (hasEnded)
		{
			return;
		}

		if (GameManager.Instance.IsLevelCompleted(level.id))
		{
			return;
		}

		// Runs before the progress checks below, which read dynamicDifficulty.
		computeDynamicDifficultyInfo();

		// Share of turns used. For example, turn 5 of 11 gives 5/10 = 0.5.
		float turnProgress = Mathf.Clamp01((float)currentTurn / ((float)numTurnsTotal - 1));

		int tries = this.currentLevelTry;
		int maxTries = levelDifficulty.tries;

		Utils.DebugLog("getDynamicDifficultyParam: %d, %d", tries, maxTries);

		if (tries < maxTries)
		{
			//Dynamic HELP_LOSE main difficulty (first tries lest than max)
			int turnMinimum = 3;
			// No help is set while currentTurn is 0, 1 or 2.
			if (currentTurn < turnMinimum)
			{
				return;
			}

			float progress = getDynamicDifficultyGoalProgress(Constants.DYNAMIC_DIFFICULTY_HELP_LOSE);
			if (progress < 0)
			{
				return;
			}

			// value and the three branches below only feed the debug log.
			int value = Mathf.RoundToInt(Mathf.Abs(progress - turnProgress) * 100);
			if (progress > turnProgress)
			{
				Utils.DebugLog("[PROGRESS] %d%% Ahead (%.2f,%.2f)", value, progress, turnProgress);
			}
			else if (progress == turnProgress)
			{
				Utils.DebugLog("[PROGRESS] EQUAL (%.2f,%.2f)", progress, turnProgress);
			}
			else
			{
				Utils.DebugLog("[PROGRESS] %d%% Behind (%.2f,%.2f)", value, progress, turnProgress);
			}

			// lesser threshold for each additional try, more level acceptance
			float achievementFactor = (1f - (float)Mathf.Max(tries - 1, 0) / (float)Mathf.Max(maxTries - 1, 0));		// 1 is for lesser tries (stricter), 0 is for hight tries (more lenient)
			float thresholdOffset = turnProgress - 0.05f * achievementFactor;		// (more is worse for player) lesser threshold, started at 5% less for tries >= 2

			
			// Once power-ups have been added, the threshold moves above turn progress instead, so
			// the player must be further ahead before help-lose starts.
			if (powerupsAdded.Count == 1)
			{
				thresholdOffset = turnProgress + 0.07f; // if added 1 powerup, help a bit more (player failed at least 2 times)
			}
			else if(powerupsAdded.Count > 1)
			{
				thresholdOffset = turnProgress + 0.30f; // more help after multiple power-ups
			}
			
			Utils.DebugLog("%.2f,%.2f, %.2f", progress, turnProgress, thresholdOffset);

			if (progress > thresholdOffset)
			{
				// The rate reaches its full 0.9 when progress is about 15% past the threshold, and
				// is scaled by 0.4 when achievementFactor is 1. Example: progress 0.6 over
				// threshold 0.5 with factor 1 gives 0.667 × 0.9 × 0.4 = 0.24.
				float rate = Mathf.Clamp01(Mathf.Abs(progress - thresholdOffset) * 6.666f) * 0.9f * Mathf.Lerp(1f, 0.4f, achievementFactor);		// more power for lesser tries

				dynamicDifficulty.difficulty = Constants.DYNAMIC_DIFFICULTY_HELP_LOSE;
				dynamicDifficulty.difficultyRate = rate;
				Utils.DebugLog("dynamicDifficulty.difficultyRate: %.2f", dynamicDifficulty.difficultyRate);
			}
			else
			{
				//Dynamic HELP_WIN
				progress = getDynamicDifficultyGoalProgress(Constants.DYNAMIC_DIFFICULTY_HELP_WIN);
				if (progress < 0)
				{
					return;
				}

				thresholdOffset = turnProgress - 0.10f;			// start helping in 10% of the level
				if (progress < thresholdOffset)
				{

					// Uses the same scaling, full at about 15% behind but capped at 0.8. For
					// example, 0.3 against 0.4 gives 0.53.
					float rate = Mathf.Clamp01(Mathf.Abs(thresholdOffset - progress) * 6.666f) * 0.8f;
					dynamicDifficulty.difficulty = Constants.DYNAMIC_DIFFICULTY_HELP_WIN;
					dynamicDifficulty.difficultyRate = rate;
				}
			}


		}
		else if ((maxTries <= 1 && tries > maxTries) || (maxTries > 1 && tries >= maxTries))
		{
			// higher tries Help win
			float progress = getDynamicDifficultyGoalProgress(Constants.DYNAMIC_DIFFICULTY_HELP_WIN);
			// When levelDifficulty.tries is 1 or less, the try equal to it falls in neither branch
			// and gets no help.
			if (progress < 0)
			{
				return;
			}

			int value = Mathf.RoundToInt(Mathf.Abs(progress - turnProgress) * 100);
			if (progress > turnProgress)
			{
				Utils.DebugLog("[PROGRESS] %d%% Ahead (%.2f,%.2f)", value, progress, turnProgress);
			}
			else if (progress == turnProgress)
			{
				Utils.DebugLog("[PROGRESS] EQUAL (%.2f,%.2f)", progress, turnProgress);
			}
			else
			{
				Utils.DebugLog("[PROGRESS] %d%% Behind (%.2f,%.2f)", value, progress, turnProgress);
			}

			// Counts extra tries, at most 9. With turnProgress 0.5 and two extra tries, the
			// threshold becomes 0.525 + 0.2 = 0.725.
			int triesOffset = Mathf.Min(Mathf.Abs(tries - maxTries), 9);

			float thresholdOffset = turnProgress * 1.1f;			// start helping in 10% of the level

			// Only the first try of a tutorial-difficulty level keeps the 10% margin. At tries
			// equal to the limit, the formula gives turnProgress × 1.05.
			if (levelDifficulty.id == Constants.DIFFICULTY_TUTORIAL && tries <= 1)
			{
				// keep threshold offset, tutorial first try
			}
			else
			{
				// bonus tries, way less helping
				thresholdOffset = turnProgress * 1.05f + 0.1f * triesOffset;
			}

			Utils.DebugLog("%.2f,%.2f, %.2f", progress, turnProgress, thresholdOffset);
			if (progress < thresholdOffset)
			{
				// Scaling is steeper here, reaching full rate at 10% behind. For example, 0.65
				// against 0.725 gives 0.75 × 0.8 = 0.6.
				float rate = Mathf.Clamp01(Mathf.Abs(thresholdOffset - progress) * 10.0f) * 0.8f;
				dynamicDifficulty.difficulty = Constants.DYNAMIC_DIFFICULTY_HELP_WIN;
				dynamicDifficulty.difficultyRate = rate;
				Utils.DebugLog("dynamicDifficulty.difficultyRate: %.2f", dynamicDifficulty.difficultyRate);
			}
		}

	}

	/// <summary>
	/// Returns the matchable id to spawn into hex. It returns 0 when no help is active, when
	/// help-win has reached MAX_GENERATED_HELP_WIN, or when a tall board has scrolled past
	/// TALL_DYNAMIC_DIFFICULTY_MAX. The tall-board return skips the count updates at the end. In
	/// every other case the choice is recorded, so later calls see it.
	/// </summary>
	protected int getDynamicDifficultyTileParam(HexTile hex)
	{
		int result = 0;

		if (isBoardTall && hexBoard.ScrollPosition > TALL_DYNAMIC_DIFFICULTY_MAX)
		{
			// on tall levels, the dynamic difficulty only works on the fist screens
			return result;
		}

		if (IsDDHelpLose())
		{
			//Dynamic difficulty LOSE
			if (dynamicDifficulty.hasGeneratedMatchablesGoal && dynamicDifficulty.matchablesLeftToCollect.Count > 0)
			{
				// Weights start as how many of each type are still needed beyond those already
				// collectable on board.
				List<Pair<int, float>> matchablesWithProbability = Utils.GetDictListSortedByValues(dynamicDifficulty.matchablesLeftToCollectMinusOnBoardCollectable);
				
				foreach (Pair<int, float> item in matchablesWithProbability)
				{
					// Inverting makes types with large needs rare. A need of 4 gives 0.25, a need
					// of 20 gives 0.05 and is raised to the 0.0666 floor, and a need of 0 or less
					// gives 1.
					if (item.Value <= 0f)
					{
						item.Value = 1f;			// if threre are no occurrences, matchable is little important
					}
					else
					{
						item.Value = Mathf.Max(1f / (item.Value), 0.0666f);		// the least is on board, the most important
					}
				}

				// Each weight is multiplied by 0.5 to the power of its landing-spot match value,
				// so a value of 2 quarters it and pieces that would join groups become less
				// likely.
				List<Pair<int, float>> weightForward = getDynamicDifficultyBestTypes(hex);
				foreach (Pair<int, float> item in weightForward)
				{
					//If there is a sequence on board, decrease (improve?) probability
					Utils.MultiplyListValueBy(matchablesWithProbability, item.Key, Mathf.Pow(0.5f, item.Value));
				}

				Utils.CapMaxListValue(matchablesWithProbability, 7f);		// too much for the same candy to appear, chose other candies

				Utils.DebugList("HelpLose", matchablesWithProbability);
				result = Utils.GetWeightedKey(matchablesWithProbability);
			}
			else
			{
				// Without a generated-matchables goal, every spawnable type starts at 1 and the
				// penalty is steeper, 0.3 per point.
				List<Pair<int, float>> matchablesWithProbability = new List<Pair<int, float>>();
				
				foreach (int matchId in GetAllMatchableIds())
				{
					matchablesWithProbability.Add(new Pair<int, float>(matchId, 1f));
				}

				List<Pair<int, float>> weightForward = getDynamicDifficultyBestTypes(hex);

				foreach (Pair<int, float> item in weightForward)
				{
					//If there is a sequence on board, decrease (improve?) probability
					Utils.MultiplyListValueBy(matchablesWithProbability, item.Key, Mathf.Pow(0.3f, item.Value));
				}
				Utils.DebugList("HelpLose", matchablesWithProbability);
				Utils.CapMaxListValue(matchablesWithProbability, 7f);
				result = Utils.GetWeightedKey(matchablesWithProbability);		// get some type of matchable
			}

		}
		else if (IsDDHelpWin() && dynamicDifficulty.numGeneratedHelpWin <= MAX_GENERATED_HELP_WIN)
		{
			// dynamic difficulty WIN
			bool generateCaptured = level.victoryConditionType == Constants.VICTORY_CONDITION_RESCUE_MATCHABLES && Utils.GetProbabilityOutcome(0.5f);
			// On rescue-matchables levels, about half the calls skip the goal weights and use
			// board counts instead.
			if (dynamicDifficulty.hasGeneratedMatchablesGoal && dynamicDifficulty.matchablesLeftToCollect.Count > 0 && !generateCaptured)
			{
				List<Pair<int, float>> matchablesWithProbability = Utils.GetDictListSortedByValues(dynamicDifficulty.matchablesLeftToCollectMinusOnBoardCollectable);
				//ensure that best in goals will be preferred
				float matchableAvg = Utils.GetDictValuesAverage(dynamicDifficulty.matchablesLeftToCollectMinusOnBoardCollectable);
				// Types with no remaining need get a tenth of the average need, so they stay
				// possible. For example, needs of 6 and 0 average 3, giving the second type 0.3.
				// An average of 0 or less counts as 1.
				if (matchableAvg <= 0f)
				{
					matchableAvg = 1f;
				}
				foreach (Pair<int, float> item in matchablesWithProbability)
				{
					if (item.Value <= 0)
					{
						item.Value = matchableAvg / 10f;
					}
				}
				
				List <Pair<int, float>> weightForward = getDynamicDifficultyBestTypes(hex);
				
				// Positive match values multiply weights linearly to favour pieces that extend
				// groups, and the cap of 5 stops one type dominating: a weight of 6 with value 2
				// becomes 12, capped to 5.
				foreach (Pair<int, float> item in weightForward)
				{
					//If there is a sequence on board, increase probability
					if (item.Value > 0)
					{
						Utils.MultiplyListValueBy(matchablesWithProbability, item.Key, item.Value);
					}
				}
				
				Utils.CapMaxListValue(matchablesWithProbability, 5f);
				
				Utils.DebugList("HelpWin", matchablesWithProbability);
				
				result = Utils.GetWeightedKey(matchablesWithProbability);		// get some type of matchable
			}
			else
			{
				// Otherwise, weights come from matchablesOnBoardGenerated, with non-positive
				// counts raised to 1, and grow by 1.5 per point of match value.
				List<Pair<int, float>> matchablesWithProbability = Utils.GetDictListSortedByValues(dynamicDifficulty.matchablesOnBoardGenerated);
				
				foreach (Pair<int, float> item in matchablesWithProbability)
				{
					if (item.Value <= 0)
					{
						item.Value = 1f;
					}
				}
				
				List<Pair<int, float>> weightForward = getDynamicDifficultyBestTypes(hex);
				
				foreach (Pair<int, float> item in weightForward)
				{
					//If there is a sequence on board, increase probability
					Utils.MultiplyListValueBy(matchablesWithProbability, item.Key, Mathf.Pow(1.5f, item.Value));
				}
				
				Utils.CapMaxListValue(matchablesWithProbability, 5f);
				
				Utils.DebugList("HelpWin", matchablesWithProbability);
				
				result = Utils.GetWeightedKey(matchablesWithProbability);		// get some type of matchable
			}
			
			//add the new matchable item to the count - it matters after detecting combos etc
			dynamicDifficulty.numGeneratedHelpWin++;
		}

		//registers that the item was added, even if it wasn't
		if(dynamicDifficulty.matchablesOnBoard.ContainsKey(result))
		{
			// Counters move as if the piece were placed: on-board counts rise and the remaining
			// need drops by one, not below 0. A result of 0 changes them only if 0 is a key.
			dynamicDifficulty.matchablesOnBoard[result]++;
		}

		if(dynamicDifficulty.matchablesOnBoardConnectable.ContainsKey(result))
		{
			dynamicDifficulty.matchablesOnBoardConnectable[result]++;
		}
		
		if(dynamicDifficulty.matchablesLeftToCollectMinusOnBoardCollectable.ContainsKey(result))
		{
			dynamicDifficulty.matchablesLeftToCollectMinusOnBoardCollectable[result] = Mathf.Max(dynamicDifficulty.matchablesLeftToCollectMinusOnBoardCollectable[result] - 1, 0);
		}
		
		return result;
	}

	/// <summary>
	/// Finds where a piece entering at origin would land and scores the types around that spot. It
	/// steps down from origin, including origin, while main tiles are empty, so forward ends as the
	/// last empty tile before an occupied one. If origin is occupied, the list is empty. Each
	/// matchable neighbour adds getTileMatchValue to its type, and the totals are returned sorted
	/// by value.
	/// </summary>
	protected List<Pair<int, float>> getDynamicDifficultyBestTypes(HexTile origin)
	{
		Dictionary<int, int> typeSequencesCount = new Dictionary<int, int>();
		
		
		HexTile forward = null;
		foreach (HexTile hexForward in origin.GetTilesInDirectionInclThis(HexTile.Direction.Bot, int.MaxValue))
		{
			MainTile tileForward = GetMainTile(hexForward.X, hexForward.Y);
			if (tileForward != null)
			{
				break;
			}
			forward = hexForward;
		}
		
		if (forward != null)
		{
			foreach (HexTile hexForward in forward.GetNeighbors())
			{
				MainTile tileForward = GetMainTile(hexForward.X, hexForward.Y);
				if (canTileBeMatched(tileForward) && tileForward.Object.Id == Constants.MAIN_TILE_OBJECT_MATCHABLE)
				{
					Utils.SafeIncrementDictKey(typeSequencesCount, tileForward.Param, this.getTileMatchValue(tileForward));
				}
			}
		}
		
		return Utils.GetDictListSortedByValues(typeSequencesCount);
	}

	
	/// <summary>
	/// Keeps seaweed Plus bonuses in step with positions for goal matchables. A tile on seaweed is
	/// raised to at least MINIMUM_SEAWEED_BONUS and marked WasOnSeaweed. A marked tile off seaweed
	/// loses that amount, floored at 0, and is unmarked. Raising replaces rather than adds, so with
	/// a minimum of 3 a bonus of 1 becomes 3, and leaving seaweed then takes it to 0.
	/// </summary>
	protected void initializeSeaweedBonuses(bool doUpdate)
	{
		for (int x = 0; x < width; x++)
		{
			for (int y = 0; y < height; y++)
			{
				MainTile mainTile = GetMainTile(x, y);
				if (mainTile != null && canTileBeRemoved(mainTile) && mainTile.Object.Id == Constants.MAIN_TILE_OBJECT_MATCHABLE && mainTile.Type == MainTile.TileType.Matchable)
				{
					if (mainTile.Object.BonusType == MainObject.ObjectBonus.None || mainTile.Object.BonusType == MainObject.ObjectBonus.Plus)
					{
						VictoryConditionCollectParam goal = getVictoryConditionCollect(mainTile.Object.Id, mainTile.Param);
						if (goal != null)
						{
							MainTile bgTile = GetBgTile(mainTile.X, mainTile.Y);
							if (bgTile != null && bgTile.Object.Id == Constants.BACKGROUND_TILE_OBJECT_SEAWEED)		// this bonus only matters for Matchable goals
							{
								if ((mainTile.Object.BonusType == MainObject.ObjectBonus.Plus && mainTile.Object.BonusParam < MINIMUM_SEAWEED_BONUS) ||
									mainTile.Object.BonusType == MainObject.ObjectBonus.None)
								{
									// seaweed makes the board more easy to collect
									mainTile.Object.InitBonus(MainObject.ObjectBonus.Plus, MINIMUM_SEAWEED_BONUS, doUpdate);
									mainTile.Object.WasOnSeaweed = true;
								}
							}
							else if (mainTile.Object.BonusType == MainObject.ObjectBonus.Plus && mainTile.Object.WasOnSeaweed == true)
							{
								mainTile.Object.InitBonus(MainObject.ObjectBonus.Plus, Mathf.Max(0, mainTile.Object.BonusParam - MINIMUM_SEAWEED_BONUS), doUpdate);
								mainTile.Object.WasOnSeaweed = false;
							}

						}
					}

				}

			}
		}

	}

	/// <summary>
	/// True only when addPlusBonuses is set and any active tutorial allows bonuses. With no
	/// tutorial, the flag alone decides.
	/// </summary>
	protected bool addPlusBonusesInclTutorial()
	{
		bool ret = true;
		if (tutorial != null)
		{
			if (!tutorial.addBonuses)
				ret = false;
		}
		return addPlusBonuses && ret;
	}

	/// <summary>
	/// Adds each cell's removal bonus as a Plus bonus on eligible tiles, stacking onto an existing
	/// Plus, so 2 plus 3 gives 5. Highlights are cleared even when bonuses are off.
	/// </summary>
	protected void processBonuses()
	{
		if (addPlusBonusesInclTutorial())
		{
			for (int x = 0; x < width; x++)
			{
				for (int y = 0; y < height; y++)
				{
					TileRemoveInfo r = getRemoveTile(x, y);
					if (r.addBonus > 0)
					{
						MainTile mainTile = GetMainTile(x, y);
						if (canTileAddBonus(mainTile))
						{
							int bonusParam = r.addBonus;
							if (mainTile.Object.BonusType == MainObject.ObjectBonus.Plus)
							{
								// add to existing bonus if is a bomb
								bonusParam += mainTile.Object.BonusParam;
							}
							
							mainTile.Object.InitBonus(MainObject.ObjectBonus.Plus, bonusParam);
						}
					}
				}
			}
		}

		clearEffectHighlights(false);
	}

	/// <summary>
	/// A tile qualifies only if it is a matchable that can be matched, has no bonus or a Plus,
	/// belongs to a collect goal, and is not listed in level.matchablesDisableBonuses. A null list
	/// blocks none.
	/// </summary>
	protected bool canTileAddBonus(MainTile tile)
	{
		if (tile != null && canTileBeMatched(tile) && tile.Object.Id == Constants.MAIN_TILE_OBJECT_MATCHABLE && tile.Type == MainTile.TileType.Matchable)
		{
			if (tile.Object.BonusType == MainObject.ObjectBonus.None || tile.Object.BonusType == MainObject.ObjectBonus.Plus)
			{
				//Some goals are not elegible to bonus generation
				if (getVictoryConditionCollect(tile.Object.Id, tile.Param) != null)
				{
					return level.matchablesDisableBonuses == null || !level.matchablesDisableBonuses.Contains(tile.Param);
				}
			}
		}
		return false;
	}

	protected void updateBonuses()
	{
		for (int x = 0; x < width; x++)
		{
			for (int y = 0; y < height; y++)
			{
				MainTile mainTile = GetMainTile(x, y);
				if (mainTile != null)
				{
					mainTile.Object.UpdateBonus();
				}
			}
		}
	}

	/// <summary>
	/// Retries queued start-up effects, keeping those initEffect reports as not done, in order, for
	/// the next call. Building a new list avoids changing the queue while enumerating it, which
	/// would throw.
	/// </summary>
	private void checkInitEffects()
	{
		if (initEffectQueue.Count > 0)
		{
			List<GameBoard.EffectQueue> newList = new List<GameBoard.EffectQueue>();
			foreach (GameBoard.EffectQueue effect in initEffectQueue)
			{
				if (!initEffect(effect.effect, effect.triggerObject))
				{
					newList.Add(effect);
				}
			}
			
			initEffectQueue = newList;
		}
	}

	/// <summary>
	/// Turns ink matchables on seaweed back into plain matchables, clears their oil on the object
	/// and the board, and plays a sound for each tile.
	/// </summary>
	private void checkClearOil()
	{
		foreach (HexTile hex in hexBoard.GetAllTilesFromBottom())
		{
			MainTile bgTile = GetBgTile(hex.X, hex.Y);
			if (bgTile != null && bgTile.Object.Id == Constants.BACKGROUND_TILE_OBJECT_SEAWEED)
			{
				MainTile inkTile = GetMainTile(hex.X, hex.Y);
				if (inkTile != null && inkTile.Object.Id == Constants.MAIN_TILE_OBJECT_MATCHABLE_INK)
				{
					inkTile.Type = MainTile.TileType.Matchable;
					inkTile.Object.Id = Constants.MAIN_TILE_OBJECT_MATCHABLE;
					inkTile.Object.ClearOil();
					removeOilEffect(inkTile.X, inkTile.Y);
					AudioMgr.Instance.PlaySound("unsticky");
				}
			}
		}
	}

	/// <summary>
	/// Counts calls toward releasing the front scheduled item. With every-turns and typeParam 3,
	/// the third call queues one item and resets the count. With custom delay, each item's own
	/// delay is the target.
	/// </summary>
	private void checkGenerateItems()
	{
		if (generateItems.Count > 0)
		{
			if (level.generateItems.type == Constants.GENERATE_ITEMS_TYPE_EVERY_TURNS)
			{
				generateItemsParam++;
				if (generateItemsParam >= level.generateItems.typeParam)
				{
					generateItemsParam = 0;
					addQueueGeneratedItems(level.generateItems.generateType, generateItems[0]);
					generateItems.RemoveAt(0);
				}
			}
			else if (level.generateItems.type == Constants.GENERATE_ITEMS_TYPE_CUSTOM_DELAY)
			{
				generateItemsParam++;
				if(generateItemsParam >= generateItems[0].delay)
				{
					addQueueGeneratedItems(level.generateItems.generateType, generateItems[0]);
					generateItems.RemoveAt(0);
					generateItemsParam = 0;
				}
			}
		}
	}

	/// <summary>
	/// Tops the queue up so board plus queued items reach typeParam. For example, 4 allowed with 1
	/// on board and 1 queued adds 2, stopping early if the schedule runs out.
	/// </summary>
	private void checkGenerateItemsOnScreen()
	{
		if (generateItems.Count > 0 && level.generateItems.type == Constants.GENERATE_ITEMS_TYPE_MAX_NUM_ON_SCREEN)
		{
			int diff = level.generateItems.typeParam - GetGeneratedObjects().Count - this.getNumQueueGeneratedItems();
			if (diff > 0)
			{
				for (int i = 0; i < diff && generateItems.Count > 0; i++)
				{
					addQueueGeneratedItems(level.generateItems.generateType, this.generateItems[0]);
					generateItems.RemoveAt(0);
				}
			}
		}
	}

	/// <summary>
	/// Places queued items for each placement type; the two bottom-row variants may use the tile
	/// above a blocked bottom tile.
	/// </summary>
	private void checkGenerateItemsOnBoard()
	{
		initGeneratedItems(Constants.GENERATE_ITEMS_GENERATE_TYPE_RANDOM_ON_SCREEN, hexBoard.GetTilesFromBottom(), false);
		initGeneratedItems(Constants.GENERATE_ITEMS_GENERATE_TYPE_SCREEN_BOTTOM, getFullBottomRow(), true);
		initGeneratedItems(Constants.GENERATE_ITEMS_GENERATE_TYPE_SCREEN_BOTTOM_RANGE, getBottomRowRange(level.generateItems.generateTypeParam1, level.generateItems.generateTypeParam2), true);
	}

	/// <summary>
	/// Places queued items of one type until the queue empties or its head has no legal tile. The
	/// head is removed only once a random candidate is chosen, so an item with no room holds back
	/// the rest until a later call.
	/// </summary>
	protected void initGeneratedItems(int type, List<HexTile> hexTiles, bool generateBot)
	{
		while (getQueueGeneratedItems(type).Count > 0)
		{
			Constants.GenerateItemsInfoItem queueItem = getFirstQueueGeneratedItem(type);
			Constants.MainTileObject queueTile = Constants.getMAIN_TILE_OBJECTS()[queueItem.id];
			
			List<HexTile> tilesCandidates = new List<HexTile>();
			foreach (HexTile hexTile in hexTiles)
			{
				if (canReplaceObject(hexTile, queueTile))
				{
					tilesCandidates.Add(hexTile);
				}
				else if (generateBot && canReplaceObject(hexTile.GetNeighbor(HexTile.Direction.Top), queueTile))
				{
					tilesCandidates.Add(hexTile.GetNeighbor(HexTile.Direction.Top));
				}
			}

			if (tilesCandidates.Count > 0)
			{
				getFirstQueueGeneratedItemsAndRemove(type);
				HexTile hexTile = Utils.GetRandomItem(tilesCandidates);
				MainTile mainTile = ReplaceMainTile(queueItem.id, queueItem.param, queueItem.param2, hexTile.X, hexTile.Y);
				
				pTween.AddTween(mainTile.Object.BoardObj, pTweenParams.BuildF(0f, 1f, 0.5f, pEasing.EaseType.easeInSine, "ptuLocalScale"));		// WARNING !!!!!  Called on grid destructing
				mainTile.Object.InitSpawnHighlight();
			}
			else
			{
				return;
			}
		}
	}

	/// <summary>
	/// For composite objects, each extra cell is reached by following its direction steps from hex.
	/// A step off the board, or an ineligible anchor or cell, rejects the spot.
	/// </summary>
	protected bool canReplaceObject(HexTile hex, Constants.MainTileObject info)
	{
		MainTile mainTile = GetMainTile(hex.X, hex.Y);
		if (!initEffectTileEligible(mainTile))
		{
			return false;
		}

		if (info.objectType == Constants.TILE_OBJECT_TYPE_COMPOSITE)
		{
			foreach (Constants.MainTileObjectTile otherTile in info.otherTiles)
			{
				HexTile tmp = hex;
				foreach (int i in otherTile.direction)
				{
					if (tmp != null)
					{
						tmp = tmp.GetNeighbor((HexTile.Direction)i);
					}
				}

				if (tmp == null)
				{
					return false;
				}

				mainTile = GetMainTile(tmp.X, tmp.Y);
				if (!initEffectTileEligible(mainTile))
				{
					return false;
				}
			}
		}
		return true;
	}


	/// <summary>
	/// Checks the level goal. Collect and move-down levels need every goal's current to reach max,
	/// so an empty list counts as met. Boss levels end at progressCurrent 0 or below, and rescue,
	/// shark and bubble levels end at progressMax. Other types never end here. onSuccess is passed
	/// to shouldReorder only when the level has not ended.
	/// </summary>
	private void checkGameEnd(System.Action onSuccess)
	{
		bool end = false;

		if (level.victoryConditionType == Constants.VICTORY_CONDITION_MOVE_ITEMS_DOWN ||
		    level.victoryConditionType == Constants.VICTORY_CONDITION_COLLECT)
		{
			bool ended = true;
			foreach(VictoryConditionCollectParam item in victoryConditions.collect)
			{
				if (item.current < item.max)
				{
					ended = false;
				}
			}
			if (ended)
			{
				end = true;
			}
		}
		else if (level.victoryConditionType == Constants.VICTORY_CONDITION_DEFEAT_BOSS)
		{
			if (victoryConditions.progressCurrent <= 0)
			{
				end = true;
			}
		}
		else if (level.victoryConditionType == Constants.VICTORY_CONDITION_RESCUE_MATCHABLES ||
				 level.victoryConditionType == Constants.VICTORY_CONDITION_FEED_SHARK ||
				 level.victoryConditionType == Constants.VICTORY_CONDITION_RESCUE_BUBBLE)
		{
			if (victoryConditions.progressCurrent >= victoryConditions.progressMax)
			{
				end = true;
			}
		}

		if (end)
		{
			currentState = GameState.Done;		// just to check 'cause there is another event after in a "while" loop, which would trigger initTurn()
			// Once hasEnded is set, getDynamicDifficultyParam returns without giving help.
			hasEnded = true;

			updateCurrentTry();

			gameEndTurnsLeft = turnsLeft;			// to count in final splash
			unhighlightPowerups();		// tutorial off

			if (tutorial != null && !tutorial.finalSplash)
			{
				finalSplashFinish();
				return;
			}

			initFinalSplash();
		}
		else if (turnsLeft <= 0 && !end)
		{
			shouldReorder(onSuccess);
		}
		else
		{
			shouldReorder(onSuccess);
		}
	}
}
