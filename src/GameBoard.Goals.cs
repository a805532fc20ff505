/*
 * Tracks level goals while tiles leave the board, plays the removal and collect animations, feeds
 * the queues of generated items and gathers the statistics used for dynamic difficulty.
 * doRemoveTile looks up the matching collect goal and builds a pQueue of tweens for the tile. It
 * books "future" goal progress at once (addMatchVictoryCondition or onTileRemoved with isFuture
 * true). It also queues the visible progress update (onMatch or onTileRemoved with false) to run
 * when the animation reaches that step. The waitingAnimations counters go up when a removal starts
 * and down when its cleanup runs. queueGenerateItems, generateItems and
 * dynamicDifficulty.progressGenerate are shared between onMatch, generateTileTop and the
 * dynamic-difficulty methods.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public partial class GameBoard : GameBoardBase, IEventListener 
{
  protected void onInitialScroll(object o)
  {
    // Duration grows with how far the board height exceeds the maximum, with a floor factor of
    // 0.5, so at least 2 seconds; an excess of twice the maximum gives a factor of 2 and an 8
    // second scroll.
    float time = Mathf.Max(0.5f, (float)((height - Constants.MAX_BOARD_HEIGHT)/Constants.MAX_BOARD_HEIGHT)) * 4.0f;
    // Only y changes; x and z are kept so the board slides vertically to its resting position.
    Vector3 targetPosition = new Vector3(boardCont.transform.localPosition.x, 0.0f, boardCont.transform.localPosition.z);
    pTween.AddTween(boardCont, pTweenParams.Build3(boardCont.transform.localPosition, targetPosition, time, pEasing.EaseType.easeInOutSine, "ptuLocalPosition", null, false));
    // The timer waits the same time as the tween, so the follow-up steps run only once the scroll
    // has finished.
    ThreadsafeTimer.Add(boardCont).Later(time, (object obj) => {
      EventManager.Instance.QueueEvent(new WindowEvent("GetBottom", "Hide", 0, 0, 0, 0));
      scrollTo(0, true, true);
      // While hasEnded stays set, doRemoveTile sends no collect flights and updateUI passes it to
      // the turns display, so it is cleared only here.
      hasEnded = false;
      checkPowerups();
    }, null);
  }

  /// <summary>
  /// firstUnlock and firstStars compare against the stars GameManager stores for this level, so
  /// calling this after that record is updated with this result would change both flags.
  /// </summary>
  protected void sendAnalyticsLevelDone(LevelDoneWindowScript.LevelDoneInfo info)
  {
    Dictionary<string, string> analyticsDict = new Dictionary<string, string>
    {
      {"id", level.id.ToString()},
      {"version", level.version.ToString()},
      {"variant", GameUtils.GetVariantText()},
      {"time", Mathf.RoundToInt(timeElapsed).ToString()},       //time played
      {"try", currentLevelTry.ToString()},               //num tries
      {"firstUnlock", GameManager.Instance.GetLevel(level.id).stars < Constants.MIN_STARS_CLEARED ? "true" : "false"},      
      {"turns", gameEndTurnsLeft.ToString()},            //num additional moves given
      {"score", info.score.ToString()},
      {"stars", info.stars.ToString()},
      {"firstStars", GameManager.Instance.GetLevel(level.id).stars < info.stars ? "true" : "false"},
      {"boosters", boostersAdded.Count.ToString()},    //num boosters used
      {"powerups", powerupsAdded.Count.ToString()},     //num powerups used
      {"moves5", turn5PowerupsAdded.ToString()},        //num 5 moves special items
      {"session", GameManager.Instance.Stats.sessions.ToString()},  //num sessions
      {"dynamic", "true"}
    };

    AnalyticsManager.Instance.LevelDone(analyticsDict);
  }

  protected void sendAnalyticsLevelFailed(string reason, bool showVC = true)
  {
    Dictionary<string, string> analyticsDict = new Dictionary<string, string>
    {
      {"id", level.id.ToString()},
      {"version", level.version.ToString()},
      {"variant", GameUtils.GetVariantText()},
      {"time", Mathf.RoundToInt(timeElapsed).ToString()},       //time played
      {"try", currentLevelTry.ToString()},               //num tries
      {"session", GameManager.Instance.Stats.sessions.ToString()}  //num sessions
    };

    // Progress-style goals report one ratio in vc1 and zeros in the rest; for example
    // progressCurrent 30 of progressMax 120 sends "0.25".
    if (level.victoryConditionType == Constants.VICTORY_CONDITION_DEFEAT_BOSS ||
        level.victoryConditionType == Constants.VICTORY_CONDITION_RESCUE_MATCHABLES ||
        level.victoryConditionType == Constants.VICTORY_CONDITION_FEED_SHARK ||
        level.victoryConditionType == Constants.VICTORY_CONDITION_RESCUE_BUBBLE)
    {
      analyticsDict["vc1"] = Sprintf.s("%.2f", (float)victoryConditions.progressCurrent / (float)victoryConditions.progressMax);
      analyticsDict["vc2"] = "0";
      analyticsDict["vc3"] = "0";
      analyticsDict["vc4"] = "0";
    }
    else
    {
      //send info for up to 4 victory conditions remaining..
      for (int i = 0; i < 4; i++)
      {
        // Each of the first four collect goals reports how many items are still missing, e.g. max
        // 20 and current 14 sends "6"; with fewer goals the higher vc keys are not set at all.
        if (i < victoryConditions.collect.Count)
        {
          analyticsDict["vc" + (i + 1)] = Sprintf.s("%d", victoryConditions.collect[i].max - victoryConditions.collect[i].current);
        }
      }
    }

    analyticsDict["type"] = reason; 

    AnalyticsManager.Instance.LevelFailed(analyticsDict);
  }

  /// <summary>
  /// Pushes goals, turns and stars to the UI from the current state; every method here that changes
  /// progress calls it afterwards.
  /// </summary>
  private void updateUI(bool animate = true)
  {
    ui.UpdateAll(victoryConditions, animate);
    ui.UpdateTurns(turnsLeft, hasEnded);
    ui.UpdateStars(GameUtils.GetLevelStars(level, score), animate);
  }

  /// <summary>
  /// Returns the first goal in list order whose id matches and whose type equals param; a goal with
  /// type 0 accepts any param. Returns null when no goal matches.
  /// </summary>
  protected VictoryConditionCollectParam getVictoryConditionCollect(int id, int param)
  {
    foreach (VictoryConditionCollectParam item in victoryConditions.collect)
    {
      if (item.id == id)
      {
        if (item.type == param || item.type == 0)
        {
          return item;
        }
      }
    }

    return null;
  }

  /// <summary>
  /// Removes one tile with animation and books its goal progress; with matchInfo the removal comes
  /// from a match, without it from another cause.
  /// </summary>
  protected void doRemoveTile(MainTile tile, MatchInfo matchInfo = null, bool addEffect = true)
  {
    bool collect = false;
    Vector3 collectPos = Vector3.zero;

    NormalBoardUIConditionCollect collectUI = null;

    VictoryConditionCollectParam collectParam = getVictoryConditionCollect(tile.Object.Id, tile.Param);
    if (collectParam != null)
    {
      // A match only counts toward a goal for removed, non-oil matchables; a removal without
      // matchInfo counts for any tile that has a goal.
      if ((matchInfo != null && collectParam.id == Constants.MAIN_TILE_OBJECT_MATCHABLE && matchInfo.isRemoved && !matchInfo.isOil) || matchInfo == null)
      {
        collect = true;
        collectUI = ui.GetCollectItemsScript(collectParam.id, collectParam.type);
        if (collectUI != null)
        {
          collectPos = collectUI.GetCenter();
        }
      }
    }

    // Once the level has ended, tiles still disappear but never fly to the goal display.
    if (hasEnded) { 
      collect = false; 
    }

    if (matchInfo != null && matchInfo.isOil)
    {
      tile.Object.AddOil();
    }

    tile.Object.ClearEffect();
    tile.Object.ClearBonus();

    tile.Object.SwitchStateMatchable(MatchableScript.AnimState.Matched, false);
    tile.Object.SwitchStateGeneric(GenericObjectScript.AnimState.Matched, false);

    float animScaleMax = 1.4f;
    float animScaleTime = 0.3f;

    pQueue queue = pQueue.AddQueue(tile.Object.BoardObj, false);

    // A mob with its own destroy animation only makes the queue wait; its objects are freed later
    // through DoRemoveTileAnimationDone, which undoes the priority counter increment.
    float mobDestroyTime = 0.0f;
    if (tile.Object.Mob != null)
    {
      mobDestroyTime = tile.Object.Mob.DestroyAnimation(true);
    }

    float collectExtraTime = 0.0f;

    // Updates the player statistics at once, before any animation plays.
    tileIsRemoved(tile.Object.Id, tile.Object.Param);

    if (mobDestroyTime > 0.0f)
    {
      queue.AddDelay(mobDestroyTime);
      waitingAnimationsPriority++;
    }
    else
    {
      // Balanced by the decrement in the final cleanup step queued at the end of this method.
      waitingAnimations++;
      queue.AddTween(tile.Object.BoardObj, pTweenParams.BuildF(1.0f, animScaleMax, animScaleTime, pEasing.EaseType.easeOutSine, "ptuLocalScale", null, false), animScaleTime);
      AudioMgr.Instance.PlaySound("generic_match1", 1, 0.0f);
      
      if (addEffect)
      {
        if (matchInfo != null)
        {
          triggerMatchEffect(tile.X, tile.Y);
        }
        else
        {
          triggerDisappearEffect(tile.X, tile.Y);
        }
      }

      if (collect)
      {
        //make it a bit deeper
        collectPos += new Vector3(0.0f, 0.0f, -100.0f);

        // The tile is moved into the same depth as the target, so the flight path stays in one z
        // plane.
        Vector3 start = tile.Object.BoardObj.transform.position;
        start.z = collectPos.z;
        tile.Object.BoardObj.transform.position = start;

        Vector3 difference = collectPos - start;
        float dAngle = Mathf.Atan2(difference.y, difference.x);
        float dMag = difference.magnitude * 0.5f;
        
        // The control point lies within 45 degrees either side of the direction to the target, at
        // 1 to 2 times collectAnimationEffectDiff but no more than half the distance; for a target
        // 400 units away and a diff of 100, it sits 100 to 200 units from the start.
        Vector3 control = start + Utils.GetVectorFromAngle(Utils.GetRandomFloat(dAngle - Mathf.PI * 45.0f/180.0f, dAngle + Mathf.PI * 45.0f/180.0f), Mathf.Min(Utils.GetRandomFloat(1.0f, 2.0f) * ui.collectAnimationEffectDiff, dMag));

        float time = 1.0f;
        float tileDelay = 0.2f;

        // The effect starts 500 units further along z than the tile, follows the same curve and is
        // destroyed 2 seconds after its flight ends.
        GameObject instanced = Instantiate(Resources.Load("CollectEffect"), start + new Vector3(0.0f, 0.0f, 500.0f), Quaternion.identity) as GameObject;
        instanced.transform.parent = mainTileCont.transform;
        queue.AddTween(instanced, pTweenParams.Build(new List<Vector3> { start, control, collectPos }, 10, time, pEasing.EaseType.easeInOutSine, "ptuPosition", null, false), 0.0f);
        DelayedDestroyScript.AddDestroy(instanced, queue.GetTime() + time + 2.0f);

        queue.AddTween(tile.Object.BoardObj, pTweenParams.Build(new List<Vector3> { start, control, collectPos }, 10, time, pEasing.EaseType.easeInOutSine, "ptuPosition", null, false), 0.0f);
        // The tile shrinks from the pop scale to zero while it flies, reaching nothing as it
        // arrives.
        queue.AddTween(tile.Object.BoardObj, pTweenParams.BuildF(animScaleMax, 0.0f, time, pEasing.EaseType.easeInQuint, "ptuLocalScale", null, false), time - tileDelay);

        // collectUI is passed as the step argument and can be null when the display has no script
        // for this goal, hence the check.
        queue.AddFunction((object obj) => {
          NormalBoardUIConditionCollect collectItem = (NormalBoardUIConditionCollect)obj;
          if (collectItem != null)
          {
            collectItem.PlayEffect();
          }
        }, collectUI, 0.0f);

        // For matches only half the delay comes before the onMatch step and the other half after
        // it, so the goal count updates 0.1 seconds after arrival instead of 0.2.
        if (matchInfo != null)
        {
          queue.AddDelay(tileDelay * 0.5f);
          collectExtraTime = tileDelay * 0.5f;
        }
        else
        {
          queue.AddDelay(tileDelay);
        }
      }
      else
      {
        // Tiles that are not collected stay in place, are shifted 1000 units along z and shrink
        // away in 0.2 seconds.
        tile.Object.BoardObj.transform.position += new Vector3(0.0f, 0.0f, -1000.0f);

        float time = 0.2f;

        queue.AddTween(tile.Object.BoardObj, pTweenParams.BuildF(animScaleMax, 0.0f, time, pEasing.EaseType.easeInQuint, "ptuLocalScale", null, false), time);
      }
    }

    // The immediate call records currentFuture so that later logic sees the progress at once; the
    // queued call raises the displayed current value when the animation gets there.
    if (matchInfo != null)
    {
      queue.AddFunction(() => onMatch(matchInfo), 0.0f);
      addMatchVictoryCondition(matchInfo, true);
    }
    else
    {
      queue.AddFunction(() => onTileRemoved(tile.Object.Id, tile.Object.Param, false), 0.0f);
      onTileRemoved(tile.Object.Id, tile.Object.Param, true);
    }

    if (collectExtraTime > 0)
    {
      queue.AddDelay(collectExtraTime);
    }

    // Cleanup is only queued here for tiles without a mob animation; mob tiles are cleaned up in
    // DoRemoveTileAnimationDone.
    if (mobDestroyTime <= 0.0f)
    {
      queue.AddFunction(() => {
        ObjectPool.Instance.Reclaim(tile.Object.SpriteObj);
        Destroy(tile.Object.BoardObj);
        waitingAnimations--;
      }, 0.0f);
    }
  }

  /// <summary>
  /// Matchables report their param to the challenge tracker; other known ids each raise one
  /// statistic, with sheep and pigs sharing a counter. Unknown ids change nothing.
  /// </summary>
  private void tileIsRemoved(int tileId, int tileParam)
  {
    bool found = false;

    if (tileId == Constants.MAIN_TILE_OBJECT_MATCHABLE)
    {
      GameManager.Instance.Challenge.FishyCollected(tileParam);
      found = true;
    }
    else if (tileId == Constants.MAIN_TILE_OBJECT_CORAL)
    {
      GameManager.Instance.Stats.CCorals += 1;
      found = true;
    }
    else if (tileId == Constants.MAIN_TILE_OBJECT_TURTLE)
    {
      GameManager.Instance.Stats.CTurtles += 1;
      found = true;
    }
    else if (tileId == Constants.MAIN_TILE_OBJECT_JOKER_FISH)
    {
      GameManager.Instance.Stats.CJokerfish += 1;
      found = true;
    }
    else if (tileId == Constants.MAIN_TILE_OBJECT_CAPTURED_MATCHABLE_STATIC)
    {
      GameManager.Instance.Stats.CNets += 1;
      found = true;
    }
    else if (tileId == Constants.MAIN_TILE_OBJECT_SHEEP || tileId == Constants.MAIN_TILE_OBJECT_PIG)
    {
      GameManager.Instance.Stats.CSheepPigs += 1;
      found = true;
    }
    else if (tileId == Constants.MAIN_TILE_OBJECT_ANEMONE)
    {
      GameManager.Instance.Stats.CAnemones += 1;
      found = true;
    }
    else if (tileId == Constants.FOREGROUND_TILE_OBJECT_ICE)
    {
      GameManager.Instance.Stats.CIce += 1;
      found = true;
    }
    else if (tileId == Constants.MAIN_TILE_OBJECT_CAGE)
    {
      GameManager.Instance.Stats.CCages += 1;
      found = true;
    }
  }

  /// <summary>
  /// Frees the sprite and board object of a tile whose mob animation has finished; passing true
  /// undoes the waitingAnimationsPriority increment that doRemoveTile made for it.
  /// </summary>
  public void DoRemoveTileAnimationDone(MainTile tile, bool updateWaitingAnim)
  {
    ObjectPool.Instance.Reclaim(tile.Object.SpriteObj);
    Destroy(tile.Object.BoardObj);

    if (updateWaitingAnim)
    {
      waitingAnimationsPriority--;
    }
  }

  /// <summary>
  /// Adds one plus bonusPlus to either the future or the current count. Both counts are then
  /// clamped to max; for example, max 10 and current 8 with bonusPlus 3 gives 12 and is clamped to
  /// 10.
  /// </summary>
  protected void addMatchVictoryCondition(MatchInfo match, bool isFuture)
  {
    VictoryConditionCollectParam item = getVictoryConditionCollect(Constants.MAIN_TILE_OBJECT_MATCHABLE, match.type);
    
    if (item != null && match.isRemoved && !match.isOil)
    {
      if (isFuture)
      {
        ++item.currentFuture;

        if (match.bonusPlus > 0)
        {
          item.currentFuture += match.bonusPlus;
        }
      }
      else
      {
        ++item.current;

        if (match.bonusPlus > 0)
        {
          item.current += match.bonusPlus;
        }
      }

      if (item.current > item.max)
      {
        item.current = item.max;
      }

      if (item.currentFuture > item.max)
      {
        item.currentFuture = item.max;
      }
    }
  }

  protected void onMatch(MatchInfo match)
  {
    addMatchVictoryCondition(match, false);

    // Every typeParam matched tiles, the head of generateItems moves into the generation queue;
    // with typeParam 5, the fifth match queues an item and resets the counter. If generateItems is
    // empty, the counter keeps growing.
    if (level.generateItems.type == Constants.GENERATE_ITEMS_TYPE_EVERY_MATCHED_TILES) {
      generateItemsParam++;
      if (generateItemsParam >= level.generateItems.typeParam && generateItems.Count > 0) {
        generateItemsParam = 0;

        addQueueGeneratedItems(level.generateItems.generateType, generateItems[0]);
        generateItems.RemoveAt(0);
      }
    }

    updateUI();
  }

  /// <summary>
  /// Sums the pending items over all generation types.
  /// </summary>
  protected int getNumQueueGeneratedItems()
  {
    int num = 0;

    foreach (KeyValuePair<int, List<Constants.GenerateItemsInfoItem>> kvp in queueGenerateItems)
    {
      num += kvp.Value.Count;
    }

    return num;
  }

  /// <summary>
  /// Creates the list for a type the first time it is used, so the items for each type stay in the
  /// order they were added.
  /// </summary>
  protected void addQueueGeneratedItems(int type, Constants.GenerateItemsInfoItem item)
  {
    if (!queueGenerateItems.ContainsKey(type))
    {
      queueGenerateItems[type] = new List<Constants.GenerateItemsInfoItem>();
    }

    queueGenerateItems[type].Add(item);
  }

  /// <summary>
  /// Returns the live list when the type exists, so callers see later additions; for an unknown
  /// type, items added to the returned empty list are not stored anywhere.
  /// </summary>
  protected List<Constants.GenerateItemsInfoItem> getQueueGeneratedItems(int type)
  {
    if (!queueGenerateItems.ContainsKey(type))
    {
      return new List<Constants.GenerateItemsInfoItem>();
    }

    return queueGenerateItems[type];
  }

  protected Constants.GenerateItemsInfoItem getFirstQueueGeneratedItem(int type)
  {
    if (!queueGenerateItems.ContainsKey(type) || queueGenerateItems[type].Count <= 0)
    {
      return null;
    }

    return queueGenerateItems[type][0];
  }

  /// <summary>
  /// Also drops the first progressGenerate entry, so that list shrinks from the front together with
  /// the queue.
  /// </summary>
  protected Constants.GenerateItemsInfoItem getFirstQueueGeneratedItemsAndRemove(int type)
  {
    if (!queueGenerateItems.ContainsKey(type) || queueGenerateItems[type].Count <= 0)
    {
      return null;
    }

    Constants.GenerateItemsInfoItem returnItem = queueGenerateItems[type][0];
    queueGenerateItems[type].RemoveAt(0);

    if (dynamicDifficulty.progressGenerate.Count > 0)
    {
      dynamicDifficulty.progressGenerate.RemoveAt(0);
    }

    return returnItem;
  }

  /// <summary>
  /// Lowers the boss progress and keeps it from going below zero; it returns true once it reaches
  /// zero. A negative val raises it.
  /// </summary>
  protected bool onBossDamage(int val)
  {
    victoryConditions.progressCurrent -= val;
    if (victoryConditions.progressCurrent <= 0)
    {
      victoryConditions.progressCurrent = 0;
    }

    updateUI();

    return victoryConditions.progressCurrent <= 0;
  }

  /// <summary>
  /// Only goals flagged with updateMax raise their target when a matching tile appears.
  /// </summary>
  protected void onTileAdded(int id, int param) {
    VictoryConditionCollectParam collectParam = getVictoryConditionCollect(id, param);
    if (collectParam != null && collectParam.updateMax) {
      collectParam.max++;
    }

    updateUI();
  }

  /// <summary>
  /// Adds one to the future or the current count of the matching goal and clamps it to max; the UI
  /// is refreshed even when no goal matches.
  /// </summary>
  protected void onTileRemoved(int id, int param, bool isFuture)
  {
    VictoryConditionCollectParam collectParam = getVictoryConditionCollect(id, param);
    if (collectParam != null)
    {
      if (isFuture)
      {
        collectParam.currentFuture++;

        if (collectParam.currentFuture > collectParam.max)
        {
          collectParam.currentFuture = collectParam.max;
        }
      }
      else
      {
        collectParam.current++;

        if (collectParam.current > collectParam.max)
        {
          collectParam.current = collectParam.max;
        }
      }
    }

    updateUI();
  }

  /// <summary>
  /// Raises both the turns left and the total, then rechecks which powerups to highlight.
  /// </summary>
  protected void addTurns(int amount)
  {
    turnsLeft += amount;
    numTurnsTotal += amount;

    updateUI();

    checkHighlightPowerups();
  }

  protected void onMatchesStart()
  {
    // A turn never takes the count below zero, but currentTurn and turnIndex still go up.
    turnsLeft = Mathf.Max(turnsLeft - 1, 0);
    currentTurn++;
    turnIndex++;

    updateUI();

    //force animation just in case the number hasn't changed..
    ui.AnimateTurns();
  }

  protected void doAddGenerateItem(int type, Constants.GenerateItemsInfoItem item)
  {
    addQueueGeneratedItems(type, item);
  }

  /// <summary>
  /// Places a queued generator item only if every tile above this one in its column holds a
  /// Matchable main tile; the top row qualifies because the loop finds no neighbour at once.
  /// Otherwise it spawns a matchable whose type dynamic difficulty picks.
  /// </summary>
  protected MainTile generateTileTop(int x, int y, Vector2 pos)
  {
    bool generate = false;

    if (getQueueGeneratedItems(Constants.GENERATE_ITEMS_GENERATE_TYPE_GENERATORS).Count > 0)
    {
      HexTile top = hexBoard.GetTile(x, y, true);
      generate = true;

      for (;;)
      {
        // Walks upward one neighbour at a time until it leaves the board or finds a tile that
        // blocks generation.
        top = top.GetNeighbor(HexTile.Direction.Top, true);
        if (top == null)
        {
          break;
        }

        MainTile mainTile = GetMainTile(top.X, top.Y);
        if (mainTile == null || mainTile.Type != MainTile.TileType.Matchable)
        {
          generate = false;
          break;
        }
      }
    }

    if (generate)
    {
      Constants.GenerateItemsInfoItem item = getFirstQueueGeneratedItemsAndRemove(Constants.GENERATE_ITEMS_GENERATE_TYPE_GENERATORS);

      // The queued item supplies id, param and param2; a mob inside the new tile is set up before
      // the tile is returned.
      MainTile tile = initMainTile(new Constants.TileObject(item.id, item.param, item.param2, true, new List<Constants.TileObjectParam>()), x, y);
      tile.Object.SetCurrentPosition(pos.x, pos.y);
      tile.Object.InitSpawnHighlight();

      if (tile.Object.Mob != null)
      {
        tile.Object.Mob.SetUp();
      }

      return tile;
    }
    else
    {
      int param = getDynamicDifficultyTileParam(hexBoard.GetTile(x, y, true));

      MainTile tile = initMainTile(new Constants.TileObject(Constants.MAIN_TILE_OBJECT_MATCHABLE, param, 0, false, new List<Constants.TileObjectParam>()), x, y);
      tile.Object.SetCurrentPosition(pos.x, pos.y);

      return tile;
    }
  }

  /// <summary>
  /// A tile is worth 1, plus its BonusParam when it has a Plus bonus; a Plus tile with param 2 is
  /// worth 3.
  /// </summary>
  protected int getTileMatchValue(MainTile tile)
  {
    int val = 1;
    if (tile.Object.BonusType == MainObject.ObjectBonus.Plus)
    {
      val += tile.Object.BonusParam;
    }

    return val;
  }

  public bool IsDDHelpWin()
  {
    // Each call makes a new random roll at difficultyRate, so two calls in a row can give
    // different answers.
    return dynamicDifficulty.difficulty == Constants.DYNAMIC_DIFFICULTY_HELP_WIN && Utils.GetProbabilityOutcome(dynamicDifficulty.difficultyRate);
  }

  public bool IsDDHelpLose()
  {
    return dynamicDifficulty.difficulty == Constants.DYNAMIC_DIFFICULTY_HELP_LOSE && Utils.GetProbabilityOutcome(dynamicDifficulty.difficultyRate);
  }

  /// <summary>
  /// Rebuilds all dynamic-difficulty statistics from scratch. Ids from GetAllMatchableIds get zero
  /// entries first, so those keys exist even when no such tile is on the board.
  /// </summary>
  protected void computeDynamicDifficultyInfo()
  {
    dynamicDifficulty.Reset();

    foreach (int id in GetAllMatchableIds())
    {
      dynamicDifficulty.matchablesOnBoardGenerated[id] = 0;
      dynamicDifficulty.matchablesOnBoardGeneratedConnectable[id] = 0;
      dynamicDifficulty.matchablesLeftToCollectMinusOnBoardCollectable[id] = 0;
      dynamicDifficulty.maxCapturedMatchableValuesMinusOnBoard[id] = 0;
    }

    int visitedWithCollect = 0;
    int visited = 0;

    foreach (HexTile tile in hexBoard.GetTilesFromBottom())
    {
      MainTile mainTile = GetMainTile(tile.X, tile.Y);
      if (mainTile != null)
      {
        if (mainTile.Object.Id == Constants.MAIN_TILE_OBJECT_MATCHABLE)
        {
          // Matchables whose type GetAllMatchableIds lists are also counted in the "generated"
          // totals, weighted by their match value.
          bool generated = GetAllMatchableIds().Contains(mainTile.Object.Param);
          int matchValue = getTileMatchValue(mainTile);
          Utils.SafeIncrementDictKey(dynamicDifficulty.matchablesOnBoard, mainTile.Object.Param, matchValue);
          if (generated)
          {
            Utils.SafeIncrementDictKey(dynamicDifficulty.matchablesOnBoardGenerated, mainTile.Object.Param, matchValue);
          }

          // A tile counts as connectable when HasMatchedGroup3OrMore finds a group of three or
          // more around it.
          if (HasMatchedGroup3OrMore(mainTile))
          {
            Utils.SafeIncrementDictKey(dynamicDifficulty.matchablesOnBoardConnectable, mainTile.Object.Param, matchValue);
            if (generated)
            {
              Utils.SafeIncrementDictKey(dynamicDifficulty.matchablesOnBoardGeneratedConnectable, mainTile.Object.Param, matchValue);
            }
          }
        }
        else if (mainTile.Object.Id == Constants.MAIN_TILE_OBJECT_CAPTURED_MATCHABLE_STATIC)
        {
          int type = mainTile.Object.Param2;

          if (!dynamicDifficulty.capturedMatchableTypes.Contains(type))
          {
            dynamicDifficulty.capturedMatchableTypes.Add(type);
          }

          if (!dynamicDifficulty.maxCapturedMatchableValues.ContainsKey(type))
          {
            dynamicDifficulty.maxCapturedMatchableValues[type] = 0;
          }

          // Captured matchables add up the value each still lacks, max minus current and rounded,
          // per inner type.
          dynamicDifficulty.maxCapturedMatchableValues[type] += Mathf.RoundToInt(mainTile.Object.Mob.GetMaxValue() - mainTile.Object.Mob.GetValue());
        }
        else if (mainTile.Object.Id == Constants.MAIN_TILE_OBJECT_BUBBLE)
        {
          foreach (int type in mainTile.Object.Mob.GetInnerIds())
          {
            if (!dynamicDifficulty.capturedMatchableTypes.Contains(type))
            {
              dynamicDifficulty.capturedMatchableTypes.Add(type);
            }

            if (!dynamicDifficulty.maxCapturedMatchableValues.ContainsKey(type))
            {
              dynamicDifficulty.maxCapturedMatchableValues[type] = 0;
            }

            // Bubbles keep only the largest remaining value per type instead of a sum.
            dynamicDifficulty.maxCapturedMatchableValues[type] = Mathf.Max(dynamicDifficulty.maxCapturedMatchableValues[type], Mathf.RoundToInt(mainTile.Object.Mob.GetMaxValue() - mainTile.Object.Mob.GetValue()));
          }
        }
        else if (mainTile.Object.Id == Constants.MAIN_TILE_OBJECT_FISHBOWL)
        {
          int innerId = mainTile.Object.Mob.GetInnerId();
          int innerParam = mainTile.Object.Mob.GetInnerParam();

          // Records each inner matchable type of a fishbowl once, if it is a goal and not listed
          // by GetAllMatchableIds.
          if (innerId == Constants.MAIN_TILE_OBJECT_MATCHABLE && getVictoryConditionCollect(innerId, innerParam) != null && !GetAllMatchableIds().Contains(innerParam) && !dynamicDifficulty.fishbowlGeneratedTypes.Contains(innerParam))
          {
            dynamicDifficulty.fishbowlGeneratedTypes.Add(innerParam);
          }
        }

        VictoryConditionCollectParam item = getVictoryConditionCollect(mainTile.Object.Id, mainTile.Param);
        if (item != null)
        {
          visitedWithCollect++;
        }

        visited++;
      }
    }

    if (visited <= 0)
    {
      dynamicDifficulty.rateBoardMatchables = 0.0f;
    }
    else
    {
      // Share of occupied tiles that belong to some goal; 12 goal tiles out of 40 give 0.3.
      dynamicDifficulty.rateBoardMatchables = (float)visitedWithCollect / (float)visited;
    }

    foreach (VictoryConditionCollectParam item in victoryConditions.collect)
    {
      if (item.id == Constants.MAIN_TILE_OBJECT_MATCHABLE && GetAllMatchableIds().Contains(item.type))
      {
        // Uses currentFuture, so items already flying count as collected. With 9 left and 4
        // connectable on the board the reduced value is 5; with 12 connectable it is clamped to 0.
        // Goals with nothing left get no entry in matchablesLeftToCollect.
        int left = item.max - item.currentFuture;
        {
          if (left > 0)
          {
            dynamicDifficulty.matchablesLeftToCollect[item.type] = dynamicDifficulty.matchablesLeftToCollectMinusOnBoardCollectable[item.type] = left;
            if (dynamicDifficulty.matchablesOnBoardConnectable.ContainsKey(item.type))
            {
              dynamicDifficulty.matchablesLeftToCollectMinusOnBoardCollectable[item.type] -= dynamicDifficulty.matchablesOnBoardConnectable[item.type];
              if (dynamicDifficulty.matchablesLeftToCollectMinusOnBoardCollectable[item.type] < 0)
              {
                dynamicDifficulty.matchablesLeftToCollectMinusOnBoardCollectable[item.type] = 0;
              }
            }
          }
        }
      }
    }

    foreach (int type in dynamicDifficulty.capturedMatchableTypes)
    {
      dynamicDifficulty.maxCapturedMatchableValuesMinusOnBoard[type] = dynamicDifficulty.maxCapturedMatchableValues[type];

      if (dynamicDifficulty.matchablesOnBoard.ContainsKey(type))
      {
        // A third of the matchables of that type on the board, rounded down, is taken from the
        // captured total and the result is floored at zero; captured 10 with 7 on board gives 10 -
        // 2 = 8.
        dynamicDifficulty.maxCapturedMatchableValuesMinusOnBoard[type] -= (dynamicDifficulty.matchablesOnBoard[type])/3;
        if (dynamicDifficulty.maxCapturedMatchableValuesMinusOnBoard[type] < 0)
        {
          dynamicDifficulty.maxCapturedMatchableValuesMinusOnBoard[type] = 0;
        }
      }

      // For captured types these values replace any values the goal loop wrote for the same type.
      dynamicDifficulty.matchablesLeftToCollect[type] = dynamicDifficulty.maxCapturedMatchableValues[type];
      dynamicDifficulty.matchablesLeftToCollectMinusOnBoardCollectable[type] = dynamicDifficulty.maxCapturedMatchableValuesMinusOnBoard[type];
    }
  }

  protected void initializeDynamicDifficulty()
  {
    dynamicDifficulty = new DynamicDifficultyInfo();

    // Very easy is the default and is replaced only when the level's difficulty id exists in the
    // table.
    levelDifficulty = Constants.getDIFFICULTIES()[Constants.DIFFICULTY_VERY_EASY].Duplicate();

    int diffId = GameUtils.GetLevelDifficulty(level);
    int tries = GameUtils.GetLevelDifficultyParam(level);

    if (Constants.getDIFFICULTIES().ContainsKey(diffId))
    {
      levelDifficulty = Constants.getDIFFICULTIES()[diffId].Duplicate();
    }

    //hack for custom work..
    if (levelDifficulty.id == Constants.DIFFICULTY_CUSTOM && tries > 0)
    {
      // A custom difficulty takes its tries from the level when that value is positive.
      levelDifficulty.tries = tries;
    }

    // Adds one progress entry per generate item, in the same order: sheep and pigs use the board
    // height, bubbles their param, anything else 0.
    foreach (Constants.GenerateItemsInfoItem item in generateItems)
    {
      int progressValue = 0;

      if (item.id == Constants.MAIN_TILE_OBJECT_SHEEP || item.id == Constants.MAIN_TILE_OBJECT_PIG)
      {
        progressValue = height;
      }
      else if (item.id == Constants.MAIN_TILE_OBJECT_BUBBLE)
      {
        progressValue = item.param;
      }

      dynamicDifficulty.progressGenerate.Add(progressValue);
    }
  }

  /// <summary>
  /// Caps val at 80% of what the goal still needs; with max 20 and currentFuture 10 the cap is 8,
  /// so 12 becomes 8.
  /// </summary>
  protected float getGoalMatchableMaxOnBoard(VictoryConditionCollectParam item, float val)
  {
    float maxOnBoard = (item.max - item.currentFuture) * 0.8f;

    if (val > maxOnBoard)
    {
      val = maxOnBoard;
    }

    return val;
  }
}
