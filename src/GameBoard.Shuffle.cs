/*
 * Runs the board's settling phase after a move: tiles fall, slide in from the sides, spawn from
 * generators and report reaching the bottom, until nothing changes or moves. initShuffle primes
 * the pass and checkShuffle is then called over and over; each call moves falling objects one step
 * and, once something lands, re-runs the logical rules until a full pass changes nothing.
 * postShuffle then returns to play, scrolls the board if needed (which can start another settle
 * pass), and updates the powerup highlights. shuffleMoveDown and shuffleMoveFromSides share each
 * hex's isWaiting flag, so an emptied hex that is waiting on a falling tile is not refilled
 * sideways. Helpers also collect mobs across the main, background and foreground layers, place
 * random tile effects, and recolour matchables.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public partial class GameBoard : GameBoardBase, IEventListener
{
    /// <summary>
    /// Gathers each distinct object that carries a mob on any of the three layers (main,
    /// background, foreground) of the hexes around the tile. The Contains checks keep an object
    /// that spans several hexes or layers from being added twice. A tile with no Hex gives an empty
    /// list.
    /// </summary>
    protected List<MainObject> getMobsNeighborhood(MainTile tile)
    {
        List<MainObject> result = new List<MainObject>();

        if (tile.Hex != null)
        {
            foreach (HexTile it in tile.Hex.GetNeighbors())
            {
                MainTile other = GetMainTile(it.X, it.Y);
                if (other != null && other.Object.Mob != null && !result.Contains(other.Object))
                {
                    result.Add(other.Object);
                }

                other = GetBgTile(it.X, it.Y);
                if (other != null && other.Object.Mob != null && !result.Contains(other.Object))
                {
                    result.Add(other.Object);
                }

                other = GetFgTile(it.X, it.Y);
                if (other != null && other.Object.Mob != null && !result.Contains(other.Object))
                {
                    result.Add(other.Object);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Same three-layer, de-duplicated mob collection as above, but over the whole board. all =
    /// true walks GetAllTilesFromBottom instead of GetTilesFromBottom; the result keeps the
    /// bottom-first order of the first hex where each object was found.
    /// </summary>
    protected List<MainObject> getAllMobs(bool all = false)
    {
        List<MainObject> result = new List<MainObject>();

        List<HexTile> tiles = new List<HexTile>();
        if (all)
        {
            tiles = hexBoard.GetAllTilesFromBottom();
        }
        else
        {
            tiles = hexBoard.GetTilesFromBottom();
        }

        foreach (HexTile hexTile in tiles)
        {
            MainTile other = GetMainTile(hexTile.X, hexTile.Y);
            if (other != null && other.Object.Mob != null && !result.Contains(other.Object))
            {
                result.Add(other.Object);
            }

            other = GetBgTile(hexTile.X, hexTile.Y);
            if (other != null && other.Object.Mob != null && !result.Contains(other.Object))
            {
                result.Add(other.Object);
            }

            other = GetFgTile(hexTile.X, hexTile.Y);
            if (other != null && other.Object.Mob != null && !result.Contains(other.Object))
            {
                result.Add(other.Object);
            }
        }

        return result;
    }

    /// <summary>
    /// Calls the callback once per distinct mob object, in bottom-up board order and layer order
    /// main, background, foreground. An object is marked visited only after its callback has run.
    /// </summary>
    protected void forAllMobs(System.Action<MainObject> callback)
    {
        List<MainObject> visited = new List<MainObject>();

        foreach (HexTile hexTile in hexBoard.GetTilesFromBottom())
        {
            // Hexes for which the board returns no tile are skipped entirely, so none of their
            // layers are checked.
            if (hexBoard.GetTile(hexTile.X, hexTile.Y) != null)
            {
                MainTile other = GetMainTile(hexTile.X, hexTile.Y);
                if (other != null && other.Object.Mob != null && !visited.Contains(other.Object))
                {
                    callback(other.Object);
                    visited.Add(other.Object);
                }

                other = GetBgTile(hexTile.X, hexTile.Y);
                if (other != null && other.Object.Mob != null && !visited.Contains(other.Object))
                {
                    callback(other.Object);
                    visited.Add(other.Object);
                }

                other = GetFgTile(hexTile.X, hexTile.Y);
                if (other != null && other.Object.Mob != null && !visited.Contains(other.Object))
                {
                    callback(other.Object);
                    visited.Add(other.Object);
                }
            }
        }
    }

    /// <summary>
    /// Must run before the first checkShuffle of a settle pass. shuffleStarting makes that first
    /// call generate items, and firstShuffle makes it run the settle rules even though nothing has
    /// landed yet. A composite object spanning several main tiles gets InitSpeed once per tile it
    /// covers.
    /// </summary>
    protected void initShuffle(bool start)
    {
        shuffleStarting = start;
        firstShuffle = true;

        for (int y = 0; y < height; ++y)
        {
            for (int x = 0; x < width; ++x)
            {
                MainTile tile = GetMainTile(x, y);
                if (tile != null)
                {
                    tile.Object.InitSpeed();
                }
            }
        }

        // Resets the per-hex shuffle records, including the isWaiting flags that shuffleMoveDown
        // sets and shuffleMoveFromSides reads.
        clearShuffleTiles();
    }

    /// <summary>
    /// Runs once the board has settled. It restores play, resolves oil, bonuses and effects, then
    /// lets checkGameEnd decide whether the turn-end work in the callback runs.
    /// </summary>
    protected void postShuffle()
    {
        currentState = GameState.Play;
        
        Utils.DebugLog("Score: %d", score);

        checkClearOil();
        initializeSeaweedBonuses(false);
        processBonuses();
        updateBonuses();

        checkInitEffects();

        // The float casts avoid integer division. Example: 15 of 20 turns gives 0.75, which is
        // above 0.7, so a try is recorded before the level is finished.
        if (!currentLevelTryUpdated && (float)currentTurn / (float)numTurnsTotal > 0.7f)
        {
            updateCurrentTry();
        }

        // Inside the callback, scrolling takes precedence. A scroll puts the board back into
        // Animate, and after 0.5 s it runs a simple shuffle whose callback is postShuffle again.
        // The out-of-turns and out-of-resources checks therefore wait until the board stops
        // scrolling.
        checkGameEnd(delegate
        {
            currentState = GameState.Play;
            checkGenerateItemsOnBoard();

            bool scrolled = checkScrollTurnEnd();

            initTutorialTurn();

            if (tutorial != null && tutorial.script != null)
            {
                tutorial.script.OnPostShuffle();
            }

            // The else-if chain means onOutOfTurns and checkOutOfResources never both run in the
            // same callback.
            if (scrolled)
            {
                currentState = GameState.Animate;
                timeLeft = 0.5f; // starts shuffling after 0.5s
                nextState = GameState.ShuffleSimple;
                shuffleCallback = postShuffle;
            }
            else if (turnsLeft <= 0 && !hasEnded)
            {
                onOutOfTurns();
            }
            else if (!hasEnded)
            {
                checkOutOfResources();
            }

            checkHighlightPowerups();
        });
    }

    /// <summary>
    /// currentLevelTryUpdated makes this fire at most once per level attempt. It bumps the locally
    /// stored try count and queues the same increment as a server action keyed by the level id.
    /// </summary>
    protected void updateCurrentTry()
    {
        if (!currentLevelTryUpdated)
        {
            Utils.DebugLog("Incrementing tries");
            var currentLevel = GameManager.Instance.GetLevel(level.id);
            currentLevel.tries++;
            GameManager.Instance.UpdateLevel(currentLevel);
            currentLevelTryUpdated = true;
            ActionData action = new ActionData();
            action.action = Constants.ACTION_INCREMENT_TRIES;
            action.intParam1 = level.id;
            ConnectionManager.Instance.QueueAction(action);
        }
    }

    /// <summary>
    /// Works as a two-state toggle around POWERUP_HIGHLIGHT_TURNS. It highlights once the turns
    /// left drop to the limit and clears the highlight when the count rises above it again, for
    /// example after extra turns are bought. The powerupsHighlighted flag stops the events from
    /// being sent again every turn.
    /// </summary>
    protected void checkHighlightPowerups()
    {
        if (!hasEnded)
        {
            if (turnsLeft <= POWERUP_HIGHLIGHT_TURNS && !powerupsHighlighted)
            {
                highlightPowerups();
            }
            else if (turnsLeft > POWERUP_HIGHLIGHT_TURNS && powerupsHighlighted)
            {
                unhighlightPowerups();
            }
        }
    }

    /// <summary>
    /// TriggerEvent is used rather than QueueEvent because highlightPowerups reads
    /// powerupsHighlightedLocal right after these calls. The flag is set only when the callback
    /// receives true.
    /// </summary>
    protected void highlightPowerupId(int powerupId)
    {
        EventManager.Instance.TriggerEvent(new WindowEvent("PowerupListItem" + powerupId,
                                                                       "Highlight", delegate(object obj)
        {
            bool highlighted = (bool)obj;
            if (highlighted)
            {
                powerupsHighlightedLocal = true;
            }
        }));
    }

    protected void highlightPowerups()
    {
        powerupsHighlighted = true;
        // The flag is cleared first so that only callbacks from this round of highlightPowerupId
        // calls can cause the HighlightBig event below.
        powerupsHighlightedLocal = false;

        if (level.victoryConditionType == Constants.VICTORY_CONDITION_MOVE_ITEMS_DOWN)
        {
            highlightPowerupId(Constants.POWERUP_TRIDENT);
            highlightPowerupId(Constants.POWERUP_CROSS);
            highlightPowerupId(Constants.POWERUP_TRIPLE_ROCKET);
        }
        else if (level.victoryConditionType == Constants.VICTORY_CONDITION_COLLECT)
        {
            foreach (var cond in victoryConditions.collect)
            {
                // The trident is highlighted at most once, and only if some collect goal has
                // between 1 and 5 items left. Example: max 20 and current 16 give 4 remaining, so
                // the trident is highlighted; a finished goal (0 left) is ignored.
                var remaining = cond.max - cond.current;
                if (remaining > 0 && remaining <= 5)
                {
                    highlightPowerupId(Constants.POWERUP_TRIDENT);
                    break;
                }
            }
            highlightPowerupId(Constants.POWERUP_BOMB);
            highlightPowerupId(Constants.POWERUP_CROSS);
            highlightPowerupId(Constants.POWERUP_FISHHOOKS);
        }
        else if (level.victoryConditionType == Constants.VICTORY_CONDITION_DEFEAT_BOSS ||
                 level.victoryConditionType == Constants.VICTORY_CONDITION_RESCUE_MATCHABLES ||
                 level.victoryConditionType == Constants.VICTORY_CONDITION_FEED_SHARK ||
                 level.victoryConditionType == Constants.VICTORY_CONDITION_RESCUE_BUBBLE)
        {
            highlightPowerupId(Constants.POWERUP_BOMB);
            highlightPowerupId(Constants.POWERUP_CROSS);
            highlightPowerupId(Constants.POWERUP_TRIPLE_ROCKET);
        }

        // The extra-turns item is activated whatever the victory condition is, even when none of
        // the branches above matched.
        EventManager.Instance.QueueEvent(new WindowEvent("PowerupListItem" + Constants.POWERUP_TURNS5,
                                                                   "Activate"));

        if (powerupsHighlightedLocal)
        {
            EventManager.Instance.QueueEvent(new WindowEvent("PowerupsListBar",
                                                                   "HighlightBig"));
        }
    }

    /// <summary>
    /// Queues Unhighlight for all six powerup items, whichever ones the current victory condition
    /// actually highlighted. It does not reset powerupsHighlightedLocal.
    /// </summary>
    protected void unhighlightPowerups()
    {
        powerupsHighlighted = false;

        EventManager.Instance.QueueEvent(new WindowEvent("PowerupListItem" + Constants.POWERUP_TRIDENT, 
                                                                   "Unhighlight"));
        EventManager.Instance.QueueEvent(new WindowEvent("PowerupListItem" + Constants.POWERUP_BOMB, 
                                                         "Unhighlight"));
        EventManager.Instance.QueueEvent(new WindowEvent("PowerupListItem" + Constants.POWERUP_CROSS,
                                                         "Unhighlight"));
        EventManager.Instance.QueueEvent(new WindowEvent("PowerupListItem" + Constants.POWERUP_FISHHOOKS, 
                                                         "Unhighlight"));
        EventManager.Instance.QueueEvent(new WindowEvent("PowerupListItem" + Constants.POWERUP_TRIPLE_ROCKET, 
                                                         "Unhighlight"));
        EventManager.Instance.QueueEvent(new WindowEvent("PowerupListItem" + Constants.POWERUP_TURNS5,
                                                                   "Unhighlight"));
    }

    /// <summary>
    /// Only levels that start scrolled at the bottom move here. The follow modes scroll only
    /// forward (to a larger position), the paged mode snaps to a page in either direction, and a
    /// queued target overrides all three. Returns whether scrollTo reported a scroll, which
    /// postShuffle uses to start another settle pass.
    /// </summary>
    protected bool checkScrollTurnEnd()
    {
        bool scrolled = false;

        if (level.scrollInfo.initialDirection == Constants.SCROLL_INITIAL_DIRECTION_BOT)
        {
            if (level.scrollInfo.scrollType == Constants.SCROLL_TYPE_FOLLOW_REMOVING_OBJECT_TYPE)
            {
                // Finds the lowest row that still holds the tracked object id. If none is left,
                // pos stays at int.MaxValue and is clamped to the top row on the next step.
                int pos = int.MaxValue;
                foreach (HexTile hexTile in hexBoard.GetAllTilesFromBottom())
                {
                    MainTile tile = GetMainTile(hexTile.X, hexTile.Y);
                    if (tile != null && tile.Object.Id == level.scrollInfo.objectId && hexTile.Y < pos)
                    {
                        pos = hexTile.Y;
                    }
                }

                if (pos >= height) pos = height - 1;

                // Converts the tracked row into a scroll offset. Example with MAX_BOARD_HEIGHT 10
                // and objectParam 3: row 30 gives 30 + 3 - 10 = 23. Results below 0 are clamped to
                // 0, and the board scrolls only if this is past the current position.
                pos += level.scrollInfo.objectParam;
                pos -= Constants.MAX_BOARD_HEIGHT;
                if (pos < 0) pos = 0;
                if (pos > hexBoard.ScrollPosition)
                {
                    scrolled = scrollTo(pos, true);
                }
            }
            else if (level.scrollInfo.scrollType == Constants.SCROLL_TYPE_FOLLOW_ITEMS_TO_BOT)
            {
                // Tracks the highest row holding the object. With no match, pos stays -1, so the
                // offset usually clamps to 0 and no forward scroll happens.
                int pos = -1;
                foreach (HexTile hexTile in hexBoard.GetAllTilesFromBottom())
                {
                    MainTile tile = GetMainTile(hexTile.X, hexTile.Y);
                    if (tile != null && tile.Object.Id == level.scrollInfo.objectId && hexTile.Y > pos)
                    {
                        pos = hexTile.Y;
                    }
                }

                pos += level.scrollInfo.objectParam;
                pos -= Constants.MAX_BOARD_HEIGHT;
                if (pos < 0) pos = 0;
                if (pos > hexBoard.ScrollPosition)
                {
                    scrolled = scrollTo(pos, true);
                }
            }
            else if (level.scrollInfo.scrollType == Constants.SCROLL_TYPE_FOLLOW_ITEMS_TO_BOT_PAGED)
            {
                int pos = -1;
                foreach (HexTile hexTile in hexBoard.GetAllTilesFromBottom())
                {
                    MainTile tile = GetMainTile(hexTile.X, hexTile.Y);
                    if (tile != null && tile.Object.Id == level.scrollInfo.objectId && hexTile.Y > pos)
                    {
                        pos = hexTile.Y;
                    }
                }

                // The page size is MAX_BOARD_HEIGHT minus objectParam. The loop finds the first
                // multiple of step that is above pos, and the Max line steps back one page.
                // Example with step 8 and pos 19: newPos goes 0, 8, 16, 24, stops at 24, and ends
                // at 16.
                if (pos >= 0)
                {
                    int step = Constants.MAX_BOARD_HEIGHT - level.scrollInfo.objectParam;
                    int newPos = 0;
                    while (true)
                    {
                        if (pos < newPos)
                        {
                            break;
                        }

                        newPos += step;
                    }
                    newPos = Mathf.Max(0, newPos - step);
                    // Unlike the follow modes, this mode scrolls on any change, so it can move the
                    // view backwards too.
                    if (newPos != hexBoard.ScrollPosition)
                    {
                        scrolled = scrollTo(newPos, true);
                    }
                }
            }

            // A queued position wins over whatever the follow rules chose. Only the first entry is
            // used, and the whole queue is then replaced with an empty list, dropping any later
            // entries.
            if (scrollToQueue.Count > 0)
            {
                scrolled = scrollTo(scrollToQueue[0], true);
                scrollToQueue = new List<int>();
            }
        }

        return scrolled;
    }

    /// <summary>
    /// Recolours a plain or ink matchable to matchableId, if the tile can be both matched and
    /// removed. It keeps a Plus bonus and any effect across the change. Other bonus types are lost,
    /// because ClearBonus runs and only Plus is restored.
    /// </summary>
    protected void tryToChangeMatchable(MainTile tile, int matchableId)
    {
        if (tile != null)
        {
            if (tile.Type == MainTile.TileType.Matchable ||
                tile.Object.Id == Constants.MAIN_TILE_OBJECT_MATCHABLE_INK)
            {
                if (canTileBeMatched(tile) && canTileBeRemoved(tile, false))
                {
                    // The bonus param and effect type are read before ClearBonus and ClearEffect
                    // run, since those calls would wipe them.
                    int bonusParam = 0;
                    if (tile.Object.BonusType == MainObject.ObjectBonus.Plus)
                    {
                        bonusParam = tile.Object.BonusParam;
                    }
                    var effectType = tile.Object.EffectType;

                    // The object and the tile both hold the colour, so both are updated together
                    // before UpdateObject redraws it.
                    tile.Object.Param = tile.Param = matchableId;
                    tile.Object.ClearBonus();
                    tile.Object.ClearEffect();
                    tile.Object.UpdateObject();
                    triggerMatchEffect(tile.X, tile.Y);

                    if (bonusParam > 0)
                    {
                        tile.Object.InitBonus(MainObject.ObjectBonus.Plus, bonusParam);
                    }
                    if(effectType != MainObject.ObjectEffect.None)
                    {
                        tile.Object.InitEffect(effectType);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Eligibility for receiving a random effect: a removable, matchable Matchable tile that has no
    /// effect yet. Tiles in the player's current selection are excluded, unlike the powerup test
    /// below, which is otherwise identical.
    /// </summary>
    protected bool initEffectTileEligible(MainTile info)
    {
        return info != null &&
                        canTileBeMatched(info) && canTileBeRemoved(info, false) &&
                        info.Type == MainTile.TileType.Matchable &&
                        info.Object.EffectType == MainObject.ObjectEffect.None &&
                        !selectedTilesList.Contains(info);
    }

    protected bool initPowerupTileEligible(MainTile info)
    {
        return info != null &&
                        canTileBeMatched(info) && canTileBeRemoved(info, false) &&
                        info.Type == MainTile.TileType.Matchable &&
                        info.Object.EffectType == MainObject.ObjectEffect.None;
    }

    protected bool initSingle(MainTile info)
    {
        return info != null &&
        info.Object.Type == MainObject.ObjectType.Single;
    }

    /// <summary>
    /// Unlike initSingle, a missing tile passes here, so callers can treat empty hexes as
    /// acceptable.
    /// </summary>
    protected bool initSingleOrEmpty(MainTile info)
    {
        return info == null ||
        info.Object.Type == MainObject.ObjectType.Single;
    }

    /// <summary>
    /// EffectType is set before InitEffect, so the object already carries the new type when the
    /// effect is set up.
    /// </summary>
    protected void initEffectDo(MainTile tile, MainObject.ObjectEffect type)
    {
        tile.Object.EffectType = type;
        tile.Object.InitEffect(type);
    }

    /// <summary>
    /// Spreads the clone tile's colour to its neighbours plus the hexes two steps away to the left
    /// and right (virtual directions) and two steps up and down. The clone tile itself is not
    /// changed. Missing hexes are skipped, and tryToChangeMatchable ignores null or ineligible
    /// tiles.
    /// </summary>
    protected void initCloneEffect(MainTile tile)
    {
        int param = tile.Param;
        foreach (HexTile it in tile.Hex.GetNeighbors())
        {
            tryToChangeMatchable(GetMainTile(it.X, it.Y), param);
        }

        HexTile left = tile.Hex.GetTileInVirtualDirection(HexTile.VirtualDirection.Left, 2);
        if (left != null)
        {
            tryToChangeMatchable(GetMainTile(left.X, left.Y), param);
        }

        HexTile right = tile.Hex.GetTileInVirtualDirection(HexTile.VirtualDirection.Right, 2);
        if (right != null)
        {
            tryToChangeMatchable(GetMainTile(right.X, right.Y), param);
        }

        HexTile top = tile.Hex.GetTileInDirection(HexTile.Direction.Top, 2);
        if (top != null)
        {
            tryToChangeMatchable(GetMainTile(top.X, top.Y), param);
        }

        HexTile bot = tile.Hex.GetTileInDirection(HexTile.Direction.Bot, 2);
        if (bot != null)
        {
            tryToChangeMatchable(GetMainTile(bot.X, bot.Y), param);
        }
    }

    /// <summary>
    /// Places one effect of the given type on a random eligible tile and returns whether it
    /// succeeded. Clone is applied at once to an interior tile. Other effects are stored on a tile,
    /// with preference rules set by dynamic difficulty and tutorial scripts. Returns false when no
    /// tile qualifies.
    /// </summary>
    protected bool initEffect(MainObject.ObjectEffect type, EffectTriggerScript trigger)
    {
        if (type == MainObject.ObjectEffect.Clone)
        {
            // Clone recolours tiles right away, so it is refused while the player has tiles
            // selected, which the recolouring could change.
            if (selectedTilesList.Count > 0)
            {
                return false;
            }

            // With margin 1 the outer ring of rows and columns is skipped. Example: on an 8-wide
            // board only x from 1 to 6 is tried.
            int margin = 1;
            List<MainTile> cloneCandidates = new List<MainTile>();
            for (int y = margin; y < height - margin; ++y)
            {
                for (int x = margin; x < width - margin; ++x)
                {
                    MainTile tile = GetMainTile(x, y);
                    if (initEffectTileEligible(tile))
                    {
                        cloneCandidates.Add(tile);
                    }
                }
            }

            if (cloneCandidates.Count > 0)
            {
                MainTile clone = Utils.GetRandomItem(cloneCandidates);
                initCloneEffect(clone);
                if (trigger != null)
                {
                    trigger.Hide();
                }

                return true;
            }
        }
        else
        {
            List<MainTile> candidates = new List<MainTile>();
            List<MainTile> moreMatchingCandidates = new List<MainTile>();

            bool helpLose = IsDDHelpLose();

            foreach (var hex in hexBoard.GetTilesFromBottom())
            {
                MainTile tile = GetMainTile(hex.X, hex.Y);

                if (initEffectTileEligible(tile))
                {
                    // Only when added effects can fire at once are tiles rated by how many
                    // eligible same-coloured neighbours they have. Every eligible tile still goes
                    // into the fallback candidates list.
                    if (addedEffectsCanBeActivatedImmediately)
                    {
                        int matchCount = 0;
                        foreach (HexTile it in tile.Hex.GetNeighbors())
                        {
                            MainTile info = GetMainTile(it.X, it.Y);
                            if (initEffectTileEligible(info) && info.Param == tile.Param)
                            {
                                ++matchCount;
                            }
                        }

                        // When dynamic difficulty is set to help the player lose, the preferred
                        // tiles are those that would not form a match and whose colour is not
                        // still needed for collection. Example with MIN_MATCH_TILES 3: one
                        // matching neighbour gives 1 + 1 = 2, which is below 3, so the tile
                        // qualifies.
                        if (helpLose)
                        {
                            if (matchCount + 1 < MIN_MATCH_TILES)
                            {
                                if (!dynamicDifficulty.matchablesLeftToCollect.ContainsKey(tile.Param) ||
                                    dynamicDifficulty.matchablesLeftToCollect[tile.Param] <= 0)
                                {
                                    moreMatchingCandidates.Add(tile);
                                }
                            }
                        }
                        else
                        {
                            // Otherwise the tiles preferred are those already part of a valid
                            // group. Example: two same-coloured neighbours give 2 + 1 = 3, which
                            // passes when MIN_MATCH_TILES is 3.
                            if (matchCount + 1 >= MIN_MATCH_TILES)
                            {
                                moreMatchingCandidates.Add(tile);
                            }
                        }
                    }
                    candidates.Add(tile);
                }
            }

            // turnIndex is read as one-based here, so turn 1 uses tutorial.turns[0]. A scripted
            // first effect hex replaces the preferred list only if it is eligible.
            int turnIdx = turnIndex - 1;
            if (tutorial != null && turnIdx >= 0 && turnIdx < tutorial.turns.Count)
            {
                LevelTutorialData.Turn turnInfo = tutorial.turns[turnIdx];
                if (turnInfo.effectHexes.Count > 0)
                {
                    if (initEffectTileEligible(GetMainTile(turnInfo.effectHexes[0].x, turnInfo.effectHexes[0].y)))
                    {
                        moreMatchingCandidates = new List<MainTile>
                        {
                            GetMainTile(turnInfo.effectHexes[0].x, turnInfo.effectHexes[0].y)
                        };
                    }
                }
                // The tutorial can override the effect type, but this is inside the non-Clone
                // branch, so the branch choice has already been made.
                if(turnInfo.effectType != MainObject.ObjectEffect.None)
                {
                    type = turnInfo.effectType;
                }
            }

            // Preferred tiles win if there are any; otherwise any eligible tile is used. When a
            // trigger object is given, it flies to the chosen hex.
            if (moreMatchingCandidates.Count > 0)
            {
                MainTile selected = Utils.GetRandomItem(moreMatchingCandidates);
                initEffectDo(selected, type);
                if (trigger != null)
                {
                    moveTriggerTo(trigger, selected.X, selected.Y);
                }

                return true;
            }
            else if (candidates.Count > 0)
            {
                MainTile selected = Utils.GetRandomItem(candidates);
                initEffectDo(selected, type);
                if (trigger != null)
                {
                    moveTriggerTo(trigger, selected.X, selected.Y);
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Tweens the trigger over 0.5 s through its current position, the midpoint and the target hex
    /// centre, with an ease-in-expo curve. z is forced to 0.
    /// </summary>
    protected void moveTriggerTo(EffectTriggerScript trigger, int x, int y)
    {
        float time = 0.5f;

        var pos = GetCenterPositionFromCoordinates(x, y);
        var currentPos = trigger.transform.localPosition;
        Vector3 vec = new Vector3(pos.x, pos.y, 0f);
        Vector3 mid = (currentPos + vec) * 0.5f;

        // Any running queue or tween on the trigger is stopped first, so the new path is not
        // fighting an older animation.
        pQueue.Stop(trigger.gameObject);
        pTween.Stop(trigger.gameObject);
        pTween.AddTween(trigger.gameObject, pTweenParams.Build(new List<Vector3>() { currentPos, mid, vec }, 10, time,
                        pEasing.EaseType.easeInExpo, "ptuLocalPosition", "ptcSoundAndDestroy"));
    }

    /// <summary>
    /// Tests whether the tile at sideHex can slide down diagonally into origin. It must be a
    /// stable, non-static single whose hex below holds a tile of type Empty. Tiles on
    /// removal-at-bottom hexes are excluded. A null hex or a failed test gives null.
    /// </summary>
    protected GameBoard.SideMoveInfo isHexSideApplicable(HexTile sideHex, HexTile origin)
    {
        if (sideHex == null)
        {
            return null;
        }

        MainTile sideTile = GetMainTile(sideHex.X, sideHex.Y);

        if (sideTile != null &&
            sideTile.Object.Type == MainObject.ObjectType.Single &&
            !isTileStatic(sideTile) &&
            sideTile.Object.IsStable)
        {
            HexTile belowSide = sideHex.GetNeighbor(HexTile.Direction.Bot);
            if (belowSide != null)
            {
                MainTile belowSideTile = GetMainTile(belowSide.X, belowSide.Y);
                if (belowSideTile != null && belowSideTile.Type == MainTile.TileType.Empty)
                {
                    foreach (HexTile it in removeAtBottomTiles)
                    {
                        if (it.X == sideHex.X && it.Y == sideHex.Y)
                        {
                            return null;
                        }
                    }

                    // The last argument is true for anything other than a plain or ink matchable.
                    // shuffleMoveDown uses it to favour sliding such objects when dynamic
                    // difficulty helps the player win.
                    return new SideMoveInfo(sideTile, origin,
                                          sideTile.Object.Id != Constants.MAIN_TILE_OBJECT_MATCHABLE &&
                                          sideTile.Object.Id != Constants.MAIN_TILE_OBJECT_MATCHABLE_INK);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Fills each empty hex, bottom to top, by pulling down the first falling tile above it or by
    /// sliding a tile in diagonally. Returns true if any tile was moved. checkShuffle calls it
    /// again until it changes nothing.
    /// </summary>
    protected bool shuffleMoveDown()
    {
        bool retval = false;

        foreach (HexTile it in hexBoard.GetTilesFromBottomToTop())
        {
            MainTile tile = GetMainTile(it.X, it.Y);
            SideMoveInfo moveInfoLeft = default(SideMoveInfo);
            SideMoveInfo moveInfoRight = default(SideMoveInfo);
            // Only hexes with no main tile are filled. The scan starts at the hex itself and walks
            // upward.
            if (tile == null)
            {
                MainTile topTile = null;
                foreach (HexTile tileAbove in it.GetTilesInDirectionInclThis(HexTile.Direction.Top))
                {
                    MainTile info = GetMainTile(tileAbove.X, tileAbove.Y);
                    if (info != null)
                    {
                        if (info.Object.Type == MainObject.ObjectType.Empty)
                        {
                            // Fall-through empties are transparent to the scan. Any other Empty
                            // object blocks the column, leaving no top tile.
                            if (info.Object.Id == Constants.MAIN_TILE_OBJECT_EMPTY_FALL_THROUGH)
                            {
                                continue;
                            }

                            break;
                        }
                        else
                        {
                            if (info.Object.Type == MainObject.ObjectType.Single &&
                                !isTileStatic(info) &&
                                info.Object.IsStable)
                            {
                                topTile = info;
                                break;
                            }
                            else
                            {
                                // A movable tile that is still in motion blocks the column, and
                                // the hex is marked waiting so shuffleMoveFromSides will not fill
                                // it from the side meanwhile.
                                if (info.Object.Type == MainObject.ObjectType.Single && !isTileStatic(info))
                                {
                                    getShuffleTile(it.X, it.Y).isWaiting = true;
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Each null hex passed on the way up is a possible landing spot. The first
                        // valid top-left and top-right slide found on each side is kept.
                        if (moveInfoLeft == null)
                        {
                            moveInfoLeft = isHexSideApplicable(tileAbove.GetNeighbor(HexTile.Direction.TopLeft), tileAbove);
                        }
                        if (moveInfoRight == null)
                        {
                            moveInfoRight = isHexSideApplicable(tileAbove.GetNeighbor(HexTile.Direction.TopRight), tileAbove);
                        }
                    }
                }

                List<SideMoveInfo> candidates = new List<SideMoveInfo>();
                List<SideMoveInfo> moreNonMatchableCandidates = new List<SideMoveInfo>();
                if (moveInfoLeft != null)
                {
                    candidates.Add(moveInfoLeft);
                }
                if (moveInfoRight != null)
                {
                    candidates.Add(moveInfoRight);
                }

                foreach (var candidate in candidates)
                {
                    if (candidate.nonMatchable)
                    {
                        moreNonMatchableCandidates.Add(candidate);
                    }
                }

                bool moveSide = false;
                bool useDiHelpMovement = false;
                // With nothing to pull down, any side slide is taken. With a top tile, a side
                // slide happens only if a random draw in [0, 1) falls under the probability.
                // Example: a draw of 0.3 slides when help-win sets 0.5.
                if (topTile == null)
                {
                    if (candidates.Count > 0)
                    {
                        moveSide = true;
                    }
                }
                else
                {
                    float rnd = Utils.GetRandomFloat(0f, 1f);
                    if (candidates.Count > 0)
                    {
                        float probability = MOVE_SIDE_PROBABILITY;

                        // Dynamic difficulty adjusts the odds only if a non-matchable candidate
                        // exists. Help-lose cuts sliding to 5%. Help-win raises it to 50% and
                        // limits the choice to non-matchable slides; because it is checked second,
                        // help-win decides if both are set.
                        if (moreNonMatchableCandidates.Count > 0)
                        {
                            if (IsDDHelpLose())
                            {
                                probability = 0.05f;
                            }
                            if (IsDDHelpWin())
                            {
                                probability = 0.5f;
                                useDiHelpMovement = true;
                            }
                        }

                        if (rnd < probability)
                        {
                            moveSide = true;
                        }
                    }
                }

                if (moveSide)
                {
                    SideMoveInfo info = Utils.GetRandomItem(candidates);

                    if (useDiHelpMovement)
                    {
                        info = Utils.GetRandomItem(moreNonMatchableCandidates);
                    }

                    // The slide can land on a hex above this one. In that case this hex is still
                    // empty and is marked waiting for the tile that will drop into it.
                    if (info.targetHex.X != it.X || info.targetHex.Y != it.Y)
                    {
                        getShuffleTile(it.X, it.Y).isWaiting = true;
                    }
                    moveTileTo(info.topTile, info.targetHex.X, info.targetHex.Y);
                    retval = true;
                }
                else if (topTile != null)
                {
                    // A straight drop fills this hex directly, so its waiting flag is cleared.
                    moveTileTo(topTile, it.X, it.Y);
                    getShuffleTile(it.X, it.Y).isWaiting = false;
                    retval = true;
                }
            }
        }

        return retval;
    }

    /// <summary>
    /// Drops each stable, non-static composite object by the largest distance that all of its cells
    /// can fall together.
    /// </summary>
    protected bool shuffleMoveDownComposite()
    {
        List<MainObject> objects = new List<MainObject>();

        bool retVal = false;

        foreach (HexTile it in hexBoard.GetTilesFromBottomToTop())
        {
            MainTile info = GetMainTile(it.X, it.Y);

            if (info != null &&
                info.Object.Type == MainObject.ObjectType.Composite &&
                !isTileStatic(info) &&
                info.Object.IsStable &&
                !objects.Contains(info.Object))
            {
                objects.Add(info.Object);
            }
        }

        foreach (MainObject it in objects)
        {
            // Below each occupied cell, hexes that are empty or belong to the object itself count
            // as free, until any other tile. Example: a cell stacked on the object's own lower
            // cell counts that cell too, so it scores one more than the lower cell. The minimum
            // over all cells is therefore set by the lowest ones.
            int minFreeSpace = int.MaxValue;
            foreach (MainTile tile in it.OccupiedTiles)
            {
                int freeSpace = 0;
                var lineTiles = hexBoard.GetTile(tile.X, tile.Y).GetTilesInDirection(HexTile.Direction.Bot);
                foreach (HexTile hex in lineTiles)
                {
                    MainTile testTile = GetMainTile(hex.X, hex.Y);
                    if (testTile == null || testTile.Object == it)
                    {
                        ++freeSpace;
                        continue;
                    }

                    break;
                }

                minFreeSpace = Mathf.Min(minFreeSpace, freeSpace);
            }

            if (minFreeSpace > 0)
            {
                // All old cells are cleared before any new ones are written. Otherwise an old cell
                // that overlaps a new one could be wiped after the move.
                foreach (MainTile tile in it.OccupiedTiles)
                {
                    SetMainTile(tile.X, tile.Y, null);
                }

                foreach (MainTile tile in it.OccupiedTiles)
                {
                    HexTile hex = hexBoard.GetTile(tile.X, tile.Y).GetTileInDirection(HexTile.Direction.Bot, minFreeSpace);
                    SetMainTile(hex.X, hex.Y, tile);
                    tile.SetPosition(hex.X, hex.Y);
                }

                // Only the logical cells jump. The object's scene target is the base tile's new
                // centre, which shuffleMoveTiles then animates towards.
                var newPos = GetCenterPositionFromCoordinates(it.BaseTile.X, it.BaseTile.Y);
                it.SetTargetPosition(newPos.x, newPos.y);
            }
        }

        return retVal;
    }

    /// <summary>
    /// Spawns a new tile for each empty hex whose column has an open path up to a generator hex,
    /// with no tile in between. Returns true if any tile was created.
    /// </summary>
    protected bool shuffleGenerateTiles()
    {
        bool retVal = false;

        foreach (HexTile it in hexBoard.GetTilesFromBottomToTop())
        {
            MainTile tile = GetMainTile(it.X, it.Y);
            if (tile == null)
            {
                bool generate = false;
                HexTile gen = null;
                // The scan includes the hex itself, so an empty generator hex fills itself. The
                // first existing tile found above stops generation.
                foreach (HexTile tileAbove in it.GetTilesInDirectionInclThis(HexTile.Direction.Top))
                {
                    MainTile info = GetMainTile(tileAbove.X, tileAbove.Y);
                    if (info != null)
                    {
                        generate = false;
                        break;
                    }
                    else if (generators.Contains(tileAbove))
                    {
                        generate = true;
                        gen = tileAbove;
                        break;
                    }
                }

                if (generate)
                {
                    // The new tile starts above the generator, stacked over any tiles still
                    // falling into that column, and its target is set to the empty hex's centre.
                    var target = getNextHighestColumnTopPosition(gen);
                    MainTile newInfo = generateTileTop(it.X, it.Y, target);
                    SetMainTile(it.X, it.Y, newInfo);
                    target = GetCenterPositionFromCoordinates(it.X, it.Y);
                    newInfo.Object.SetTargetPosition(target.x, target.y);
                    retVal = true;
                }
            }
        }

        return retVal;
    }

    /// <summary>
    /// Returns a spawn point one hex spacing above the generator and pushes it higher past each
    /// object that sits above it in that column, so new tiles line up behind ones still falling in.
    /// </summary>
    protected Vector2 getNextHighestColumnTopPosition(HexTile gen)
    {
        Vector2 posNorm = gen.GetDirectionVector(HexTile.Direction.Top);
        Vector2 target = GetCenterPositionFromCoordinates(gen.X, gen.Y) + posNorm * HEX_Y_DIFF;
        foreach (HexTile it in gen.GetLineTiles(HexTile.Direction.Bot))
        {
            MainTile info = GetMainTile(it.X, it.Y);
            if (info != null && info.Type != MainTile.TileType.Empty)
            {
                Vector2 pos = new Vector2(info.Object.SceneX, info.Object.SceneY);
                Vector2 diff = pos - target;
                // An object counts as in the way when it lies within 10 degrees of straight up
                // from the current spawn point, or within about 0.32 units of it (squared distance
                // under 0.1). The point then moves one hex spacing above that object.
                if (Vector2.Angle(diff, posNorm) < 10f ||
                   (diff.sqrMagnitude < 0.1f))
                {
                    target = pos + posNorm * HEX_Y_DIFF;
                }
            }
        }

        return target;
    }

    /// <summary>
    /// Fills one empty, non-waiting hex from its top-left or top-right neighbour, picking at random
    /// between valid stable singles.
    /// </summary>
    protected bool shuffleMoveFromSides()
    {
        bool retVal = false;

        foreach (HexTile it in hexBoard.GetTilesFromBottomToTop())
        {
            MainTile tile = GetMainTile(it.X, it.Y);
            if (tile == null && !getShuffleTile(it.X, it.Y).isWaiting)
            {
                List<MainTile> candidates = new List<MainTile>();
                foreach (HexTile sideHex in it.GetNeighbors(new List<HexTile.Direction>{HexTile.Direction.TopLeft, 
                                                                                       HexTile.Direction.TopRight}))
                {
                    MainTile sideInfo = GetMainTile(sideHex.X, sideHex.Y);

                    if (sideInfo != null &&
                        sideInfo.Object.Type == MainObject.ObjectType.Single &&
                        !isTileStatic(sideInfo) &&
                        sideInfo.Object.IsStable)
                    {
                        candidates.Add(sideInfo);
                    }
                }

                if (candidates.Count > 0)
                {
                    MainTile selected = Utils.GetRandomItem(candidates);
                    moveTileTo(selected, it.X, it.Y);
                    retVal = true;

                    // At most one tile moves per call. checkShuffle then restarts its rule loop
                    // from shuffleMoveDown, so vertical drops take priority over further side
                    // fills.
                    break;
                }
            }
        }

        return retVal;
    }

    /// <summary>
    /// Notifies each distinct mob of the stable objects resting on the removal-at-bottom hexes.
    /// Mobs are gathered first, so one spanning several such hexes is notified once.
    /// </summary>
    protected bool shuffleCheckBottom()
    {
        bool retVal = false;

        List<MobBase> visited = new List<MobBase>();

        foreach (HexTile hexInfo in removeAtBottomTiles)
        {
            MainTile tile = GetMainTile(hexInfo.X, hexInfo.Y);
            if (tile != null && tile.Object != null && tile.Object.Mob != null &&
                !visited.Contains(tile.Object.Mob) && tile.Object.IsStable)
            {
                visited.Add(tile.Object.Mob);
            }
        }

        // Every gathered mob is notified even after one returns true. Any true result triggers
        // on-screen item generation and makes checkShuffle run another pass.
        foreach (MobBase mob in visited)
        {
            if (mob.OnHitBottom())
            {
                retVal = true;
            }
        }

        if (retVal)
        {
            checkGenerateItemsOnScreen();
        }

        return retVal;
    }

    /// <summary>
    /// Moves every falling single, and each composite once through its base tile, one step using
    /// tileAcceleration and tileMaxSpeed. Returns whether anything was moving, and sets
    /// becameStable if any object landed in this step.
    /// </summary>
    protected bool shuffleMoveTiles(out bool becameStable)
    {
        bool retVal = false;
        becameStable = false;

        foreach (HexTile it in hexBoard.GetTilesFromBottomToTop())
        {
            MainTile info = GetMainTile(it.X, it.Y);
            if (info != null &&
                (info.Object.Type == MainObject.ObjectType.Single || info.Object.BaseTile == info))
            {
                if (!info.Object.IsStable)
                {
                    bool wasStable = info.Object.IsStable;
                    bool isStable = info.Object.UpdatePosition(tileAcceleration, tileMaxSpeed);
                    retVal = true;
                    // Inside this branch the object was moving, so becameStable is set exactly
                    // when UpdatePosition reports it has now settled. The landing sound is played
                    // only for single objects and only when shuffleSounds is on.
                    if (isStable && !wasStable)
                    {
                        becameStable = true;
                        if (info.Object.Type == MainObject.ObjectType.Single && shuffleSounds)
                        {
                            AudioMgr.Instance.PlaySound("fall_down", 1, 0.0f);
                        }
                    }
                }
            }
        }

        return retVal;
    }

    /// <summary>
    /// One step of the settle phase, called repeatedly. It returns true only when no rule changed
    /// the board and nothing is still moving.
    /// </summary>
    protected bool checkShuffle()
    {
        bool retVal = false;
        bool becameStable = true;

        bool somethingInShuffle = true;

        // Only on the first step after initShuffle(true): generate items and fetch the
        // dynamic-difficulty parameter before anything falls.
        if (shuffleStarting)
        {
            checkGenerateItems();
            checkGenerateItemsOnScreen();
            shuffleStarting = false;
            getDynamicDifficultyParam();
        }

        // Visibility checks are turned off while tiles are moved around and turned back on once
        // animation states are set at the end.
        hexBoard.CheckVisibility = false;

        somethingInShuffle = shuffleMoveTiles(out becameStable);

        // On the first step the rules run even though nothing has landed yet, so holes left by the
        // last move start filling at once.
        if (firstShuffle)
        {
            becameStable = true;
            firstShuffle = false;
        }

        // The rule loop runs only when something has just landed or nothing is moving, which is
        // when it can find new work.
        if (becameStable || !somethingInShuffle)
        {
            // Rules run in priority order: vertical drops, generation, composite drops, side
            // fills. Each success restarts from drops, so generation happens only once nothing can
            // fall. Bottom checks run last, and the loop exits only after a full pass with no
            // change.
            while (true)
            {
                bool diff = shuffleMoveDown();
                if (diff)
                {
                    retVal = true;
                    continue;
                }

                bool genDiff = shuffleGenerateTiles();
                if (genDiff)
                {
                   retVal = true;
                    continue;
                }

                bool compDiff = shuffleMoveDownComposite();
                if (compDiff)
                {
                    retVal = true;
                    continue;
                }
            
                bool tilesCollapseDiff = shuffleMoveFromSides();
                if (tilesCollapseDiff)
                {
                    retVal = true;
                    continue;
                }

                bool bottomDiff = shuffleCheckBottom();

                if (diff || genDiff || compDiff || tilesCollapseDiff || bottomDiff)
                {
                    retVal = true;
                }

                if (!diff && !genDiff && !compDiff && !tilesCollapseDiff && !bottomDiff)
                {
                    break;
                }
            }
        }

        // Objects still moving get falling animations, and stable objects are told to Drop.
        foreach (HexTile it in hexBoard.GetAllTilesFromBottom())
        {
            MainTile info = GetMainTile(it.X, it.Y);
            if (info != null && !info.Object.IsStable)
            {
                info.Object.SwitchStateMatchable(MatchableScript.AnimState.Fall);
                info.Object.SwitchStateGeneric(GenericObjectScript.AnimState.Fall);
            }
            else if (info != null && info.Object.IsStable)
            {
                info.Object.Drop();
            }
        }
        hexBoard.CheckVisibility = true;

        // Done only when neither the rules nor the movement step did anything in this call.
        if (!retVal && !somethingInShuffle)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Moves a tile to (x, y) in the board grid and sets its scene target to that hex's centre.
    /// Pass clearExisting = false to keep the old cell's entry. The visible move happens later
    /// through shuffleMoveTiles.
    /// </summary>
    protected void moveTileTo(MainTile tile, int x, int y, bool clearExisting = true)
    {
        if (clearExisting)
        {
            SetMainTile(tile.X, tile.Y, null);
        }

        SetMainTile(x, y, tile);
        tile.SetPosition(x, y);

        var pos = GetCenterPositionFromCoordinates(x, y);
        tile.Object.SetTargetPosition(pos.x, pos.y);
    }

    /// <summary>
    /// Mob speed is expressed in multiples of the horizontal hex spacing, so it scales with the
    /// board layout.
    /// </summary>
    public float GetDefaultMobVelocity()
    {
        return HEX_X_DIFF * DEFAULT_MOB_VELOCITY;
    }
}
