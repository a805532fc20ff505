/*
 * Builds a level's board and starts its tutorial or initial scroll, and also holds the tutorial
 * overlay helpers and the board scroll helpers. The init coroutine reads the level's background,
 * main and foreground layers. It re-rolls the colors of unassigned matchable tiles until at least
 * one group reaches MIN_MATCH_TILES. It then creates tiles, highlight effects, mist, bottom arrows
 * and two static sprite batches, positions the containers, and calls onInitDone. onInitDone sets
 * up victory conditions, UI, start items and either the first tutorial turn or the bottom-start
 * scroll. The tutorial turn methods create and remove overlay objects through shared fields, and
 * scrollTo moves boardCont and updates mist and arrows to match the scroll position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class GameBoard : GameBoardBase, IEventListener
{
    #region Public methods

    /// <summary>
    /// Has to be run as a coroutine. Whenever more than frameTime seconds of real time have passed
    /// since the last yield, it yields one WaitForEndOfFrame, so large boards are built across
    /// several frames. It finishes by calling onInitDone and queueing two window events.
    /// </summary>
    public IEnumerator init()
    {
        var startTime = Time.realtimeSinceStartup;
        // Time budget per frame, in seconds of real time, before init yields.
        var frameTime = 0.1f;

        var hexTiles = new List<Vector3>();
        // hexTileObjs and hexTileBgs are fields reset on every init. The local hexTiles keeps a
        // position plus a sprite variant number in z.
        hexTileObjs = new List<GameObject>();
        hexTileBgs = new List<Vector3>();

        var mobs = new List<MobBase>();

        // All three layer arrays hold width * height entries and are indexed through getIndex.
        // Where a level list is shorter than that, an empty tile is used instead.
        var bgTiles = new Constants.TileObject[width * height];
        var mainTiles = new Constants.TileObject[width * height];
        var fgTiles = new Constants.TileObject[width * height];

        for (var x = 0; x < width; x++)
        {
            for (var y = 0; y < height; y++)
            {
                var index = getIndex(x, y);

                // Stays in place only when level.backgroundTiles has no entry for this index. The
                // foreground below uses the same fallback.
                var bgTile = new Constants.TileObject(Constants.BACKGROUND_TILE_OBJECT_EMPTY, 0, 0, false,
                    new List<Constants.TileObjectParam>());
                if (index < level.backgroundTiles.Count)
                {
                    bgTile = level.backgroundTiles[index];
                }
                bgTiles[index] = bgTile;

                var fgTile = new Constants.TileObject(Constants.FOREGROUND_TILE_OBJECT_EMPTY, 0, 0, false,
                    new List<Constants.TileObjectParam>());
                if (index < level.foregroundTiles.Count)
                {
                    fgTile = level.foregroundTiles[index];
                }
                fgTiles[index] = fgTile;
            }

            // The time check runs once per column, so work inside one column is never split across
            // frames.
            if (Time.realtimeSinceStartup - startTime > frameTime)
            {
                yield return new WaitForEndOfFrame();
                startTime = Time.realtimeSinceStartup;
            }
        }

        // initial matchable check
        // not simple, because we need to pre-generate colors
        for (var i = 0; i < 100; i++)
        {
            // Each attempt rebuilds all of mainTiles from level.mainTiles and rolls the colors
            // again. After 100 attempts with no group found, the colors of the last attempt are
            // kept.
            for (var x = 0; x < width; x++)
            {
                for (var y = 0; y < height; y++)
                {
                    var index = getIndex(x, y);

                    var mainTile = new Constants.TileObject(Constants.MAIN_TILE_OBJECT_EMPTY, 0, 0, false,
                        new List<Constants.TileObjectParam>());
                    if (index < level.mainTiles.Count)
                    {
                        mainTile = level.mainTiles[index].Duplicate();
                    }
                    mainTiles[index] = mainTile;

                    // A param of 0 marks a tile with no preset color. Only such tiles that pass
                    // canInitTileBeMatchedSimple get a random id, and ink tiles draw from the
                    // separate ink pool.
                    if (mainTile.param == 0 && canInitTileBeMatchedSimple(mainTile, fgTiles[index]))
                    {
                        if (mainTile.id == Constants.MAIN_TILE_OBJECT_MATCHABLE_INK)
                        {
                            mainTile.param = GetRandomMatchableInkId();
                        }
                        else
                        {
                            mainTile.param = GetRandomMatchableId();
                        }
                    }
                }

                // Same per-column yield check, repeated inside every attempt.
                if (Time.realtimeSinceStartup - startTime > frameTime)
                {
                    yield return new WaitForEndOfFrame();
                    startTime = Time.realtimeSinceStartup;
                }
            }


            // count how many groups on the screen
            var canMatch = false;

            // Stops at the first tile whose group from getInitMatchedGroupSimple reaches
            // MIN_MATCH_TILES. For example, if MIN_MATCH_TILES were 3 and three adjacent tiles had
            // the same rolled color, canMatch becomes true and the retry loop ends.
            foreach (var hexInfo in hexBoard.GetTilesFromBottom())
            {
                var mainTile = mainTiles[getIndex(hexInfo.X, hexInfo.Y)];
                var fgTile = fgTiles[getIndex(hexInfo.X, hexInfo.Y)];
                if (canInitTileBeMatchedSimple(mainTile, fgTile) &&
                    getInitMatchedGroupSimple(hexInfo, mainTiles, fgTiles) >= MIN_MATCH_TILES)
                {
                    canMatch = true;
                    break;
                }
            }

            if (canMatch)
            {
                break;
            }
        }

        var maxHeight = 0f;

        // Reversed, so tiles are created in the opposite order to GetAllTilesFromBottom.
        var tiles = hexBoard.GetAllTilesFromBottom();
        tiles.Reverse();

        foreach (var indexTile in tiles)
        {
            var x = indexTile.X;
            var y = indexTile.Y;
            var index = getIndex(x, y);

            var bgTile = bgTiles[index];
            var mainTile = mainTiles[index];
            var fgTile = fgTiles[index];

            // When level.generators is shorter than the board, the cell has no generator.
            var generatorId = Constants.GENERATOR_TILE_OBJECT_NONE;
            if (index < level.generators.Count)
            {
                generatorId = level.generators[index];
            }

            // Top generators go into generators. Bottom ones go into removeAtBottomTiles, which
            // getBottomArrowTiles later returns on move-items-down levels.
            if (generatorId == Constants.GENERATOR_TILE_OBJECT_TOP)
            {
                generators.Add(hexBoard.GetTile(x, y, false));
            }
            else if (generatorId == Constants.GENERATOR_TILE_OBJECT_BOTTOM)
            {
                removeAtBottomTiles.Add(hexBoard.GetTile(x, y, false));
            }

            // Only non-empty cells get a hex background, a highlight effect and mist. maxHeight
            // keeps the largest absolute y among them and is used later for vertical centering.
            if (mainTile.id != Constants.MAIN_TILE_OBJECT_EMPTY && mainTile.id != Constants.MAIN_TILE_OBJECT_EMPTY_FALL_THROUGH)
            {
                var pos = GetCenterPositionFromCoordinates(x, y);
                maxHeight = Mathf.Max(maxHeight, Mathf.Abs(pos.y));

                // Picks one of three background sprite variants from x parity and y mod 3. For
                // example, x=0,y=1 gives 2; x=1,y=0 gives 3; x=0,y=0 matches neither test and
                // stays 1.
                var hexIndex = 1;
                if ((y % 3 == 1 && x % 2 == 0) || (y % 3 == 2 && x % 2 == 1))
                {
                    hexIndex = 2;
                }
                if ((y % 3 == 2 && x % 2 == 0) || (y % 3 == 0 && x % 2 == 1))
                {
                    hexIndex = 3;
                }
                hexTiles.Add(new Vector3(pos.x, pos.y, hexIndex));


                var hexTile = hexBoard.GetTile(x, y, false);
                var neighbors = hexTile.GetNeighbors(null, false);
                // An outline is needed where the hex has fewer than NUM_DIRECTIONS neighbors (a
                // board edge), or where any neighbor is empty in level.mainTiles.
                var showBg = false;
                if (neighbors.Count < HexTile.NUM_DIRECTIONS)
                {
                    showBg = true;
                }

                foreach (HexTile neighbor in neighbors)
                {
                    var ind = getIndex(neighbor.X, neighbor.Y);
                    if (ind < level.mainTiles.Count)
                    {
                        Constants.TileObject neighborTile = level.mainTiles[ind];
                        if (neighborTile.id == Constants.MAIN_TILE_OBJECT_EMPTY || neighborTile.id == Constants.MAIN_TILE_OBJECT_EMPTY_FALL_THROUGH)
                        {
                            showBg = true;
                        }
                    }
                }

                if (showBg)
                {
                    hexTileBgs.Add(new Vector3(pos.x, pos.y, 0));
                }

                // Every non-empty cell gets a highlight effect. It starts hidden without animation
                // and is stored in effectHighlightTiles under the cell index.
                var effObj = Instantiate(Resources.Load("EffectHighlight")) as GameObject;
                effObj.transform.parent = effectHighlightCont.transform;
                effObj.transform.localPosition = new Vector3(pos.x, pos.y, 0);

                var ehs = effObj.GetComponent<EffectHighlightScript>();
                ehs.Hide(false);
                effectHighlightTiles[index] = ehs;

                // Mist exists only on tall boards, at z -1500 on the foreground container.
                // scrollTo and clearScroll later show or hide it.
                if (isBoardTall)
                {
                    var mistObj = Instantiate(Resources.Load("Mist")) as GameObject;
                    mistObj.transform.parent = fgTileCont.transform;
                    mistObj.transform.localPosition = new Vector3(pos.x, pos.y, -1500);

                    var ms = mistObj.GetComponent<MistScript>();
                    ms.Hide(false);
                    mistTiles[index] = ms;
                }
            }

            // Each init call may return null. Any mob found on a layer is collected so it can be
            // set up only after all layers exist.
            var tileBg = initBgTile(bgTile, x, y);
            if (tileBg != null && tileBg.Object != null && tileBg.Object.Mob != null)
            {
                mobs.Add(tileBg.Object.Mob);
            }

            var tileMain = initMainTile(mainTile, x, y);
            if (tileMain != null && tileMain.Object != null && tileMain.Object.Mob != null)
            {
                mobs.Add(tileMain.Object.Mob);
            }

            var tileFg = initFgTile(fgTile, x, y);
            if (tileFg != null && tileFg.Object != null && tileFg.Object.Mob != null)
            {
                mobs.Add(tileFg.Object.Mob);
            }

            // A PreventRemove foreground freezes the main object underneath it.
            if (tileFg.Type == MainTile.TileType.PreventRemove)
            {
                tileMain.Object.Freeze();
            }

            if (Time.realtimeSinceStartup - startTime > frameTime)
            {
                yield return new WaitForEndOfFrame();
                startTime = Time.realtimeSinceStartup;
            }
        }


        // Adds half a row so the full height of the topmost hex counts toward the board height.
        maxHeight += HEX_Y_DIFF / 2;

        var visibleHeight = GUIManager.Instance.VirtualHeight - TOP_BOT_SPACE * 2f;
        // x centers the design width inside the virtual width and shifts by half the unused
        // columns. For example, if width is 2 below MAX_BOARD_WIDTH, the board moves right by one
        // HEX_X_DIFF.
        boardInitCont.transform.localPosition = new Vector3(
            (GUIManager.Instance.VirtualWidth - GUIManager.Instance.DesignWidth) / 2f + (Constants.MAX_BOARD_WIDTH - width) * HEX_X_DIFF / 2f,
            -TOP_BOT_SPACE,
            boardInitCont.transform.localPosition.z);

        boardCont.transform.localPosition = new Vector3(0, 0, boardCont.transform.localPosition.z);
        // Bottom-start levels sit at a fixed top offset and jump to scroll position 0. Other
        // levels are centered vertically using the space left over after maxHeight.
        if (level.scrollInfo.initialDirection == Constants.SCROLL_INITIAL_DIRECTION_BOT)
        {
            boardInitCont.transform.localPosition = new Vector3(
                boardInitCont.transform.localPosition.x,
                -(TOP_SPACE_SCROLL + ((GUIManager.Instance.VirtualHeight - GUIManager.Instance.DesignHeight) * 0.5f)),
                boardInitCont.transform.localPosition.z
            );

            // Not animated, so the unchanged-position early return in scrollTo cannot skip this
            // call.
            scrollTo(0, false, false);
        }
        else
        {
            boardInitCont.transform.localPosition = new Vector3(
                boardInitCont.transform.localPosition.x,
                -TOP_BOT_SPACE + TOP_SPACE_DIFF - (visibleHeight - maxHeight) / 2f,
                boardInitCont.transform.localPosition.z
            );
        }

        if (isBoardTall || level.victoryConditionType == Constants.VICTORY_CONDITION_MOVE_ITEMS_DOWN)
        {
            var botRow = getBottomArrowTiles();
            foreach (var hex in botRow)
            {
                var tile = GetMainTile(hex.X, hex.Y);
                // && binds tighter than ||, so on tall boards every returned hex gets an arrow.
                // Otherwise only hexes with a non-empty main object get one. Arrows are keyed by
                // column X.
                if (tile != null && tile.Object.Type != MainObject.ObjectType.Empty || isBoardTall)
                {
                    var pos = GetCenterPositionFromCoordinates(hex.X, hex.Y);

                    var arrowObj = Instantiate(Resources.Load("BottomArrow")) as GameObject;
                    arrowObj.transform.parent = fgTileCont.transform;
                    arrowObj.transform.localPosition = new Vector3(pos.x, pos.y, -2000);

                    var bas = arrowObj.GetComponent<BottomArrowScript>();
                    bas.Show(true);
                    bottomArrows[hex.X] = bas;
                }
            }
        }

        // Mobs are set up only after every layer exists, with the same per-frame yield check.
        foreach (MobBase mob in mobs)
        {
            mob.SetUp();
            if (Time.realtimeSinceStartup - startTime > frameTime)
            {
                yield return new WaitForEndOfFrame();
                startTime = Time.realtimeSinceStartup;
            }
        }

        // All hex backgrounds are drawn as one static batch. The template instance only supplies
        // the sprite collection and ids, and is destroyed afterwards.
        if (hexTiles.Count > 0)
        {
            var bgObj = Instantiate(Resources.Load("HexTile")) as GameObject;
            var spriteCollection = bgObj.GetComponent<tk2dBaseSprite>().Collection;
            var scale = new Vector3(
                bgObj.transform.localScale.x * bgObj.GetComponent<tk2dBaseSprite>().scale.x,
                bgObj.transform.localScale.y * bgObj.GetComponent<tk2dBaseSprite>().scale.y,
                bgObj.transform.localScale.z * bgObj.GetComponent<tk2dBaseSprite>().scale.z
            );
            scale = new Vector3(0.76f, 0.76f, 0.76f);

            var sprite = bgObj.GetComponent<tk2dBaseSprite>();
            // Maps the variant number stored in z by the loop above to a sprite id.
            var spriteIds = new Dictionary<int, int>();
            spriteIds[1] = sprite.GetSpriteIdByName("hex_bg1");
            spriteIds[2] = sprite.GetSpriteIdByName("hex_bg2");
            spriteIds[3] = sprite.GetSpriteIdByName("hex_bg3");
            spriteIds[4] = sprite.GetSpriteIdByName("hex_bg1");

            bgBatcher.batchedSprites = new tk2dBatchedSprite[hexTiles.Count];
            for (var i = 0; i < bgBatcher.batchedSprites.Length; i++)
            {
                var bs = new tk2dBatchedSprite();
                bs.spriteCollection = spriteCollection;
                // z was stored as a float, so it is rounded back to an integer key.
                bs.spriteId = spriteIds[Mathf.RoundToInt(hexTiles[i].z)];
                bs.relativeMatrix.SetTRS(new Vector3(hexTiles[i].x, hexTiles[i].y, 0), Quaternion.identity, scale);
                bgBatcher.batchedSprites[i] = bs;
            }
            bgBatcher.SetFlag(tk2dStaticSpriteBatcher.Flags.GenerateCollider, false);
            bgBatcher.Build();

            Object.DestroyImmediate(bgObj);
        }

        // The outline batch uses the template's own sprite id and combined scale for every entry.
        if (hexTileBgs.Count > 0)
        {
            var bgObj = Instantiate(Resources.Load("HexTileBg4")) as GameObject;
            var spriteCollection = bgObj.GetComponent<tk2dBaseSprite>().Collection;
            var scale = new Vector3(
                bgObj.transform.localScale.x * bgObj.GetComponent<tk2dBaseSprite>().scale.x,
                bgObj.transform.localScale.y * bgObj.GetComponent<tk2dBaseSprite>().scale.y,
                bgObj.transform.localScale.z * bgObj.GetComponent<tk2dBaseSprite>().scale.z
            );
            var spriteId = bgObj.GetComponent<tk2dBaseSprite>().spriteId;

            bgBatcherBg.batchedSprites = new tk2dBatchedSprite[hexTileBgs.Count];
            for (var i = 0; i < bgBatcherBg.batchedSprites.Length; i++)
            {
                var bs = new tk2dBatchedSprite();
                bs.spriteCollection = spriteCollection;
                bs.spriteId = spriteId;
                bs.relativeMatrix.SetTRS(hexTileBgs[i], Quaternion.identity, scale);
                bgBatcherBg.batchedSprites[i] = bs;
            }
            bgBatcherBg.SetFlag(tk2dStaticSpriteBatcher.Flags.GenerateCollider, false);
            bgBatcherBg.Build();

            Object.DestroyImmediate(bgObj);
        }

        // Runs once all tiles, mobs and batches exist. The two window events are queued only after
        // onInitDone returns.
        checkTmpCrossEffect();
        onInitDone();

        EventManager.Instance.QueueEvent(new WindowEvent("Transition", "Call", 0, 0, 0, 0));
        EventManager.Instance.QueueEvent(new WindowEvent("InitScript", "Call", 0, 0, 0, 0));
    }

    /// <summary>
    /// Needs the board tiles built by init. Victory progress, the UI, start items and the tutorial
    /// or initial scroll are all decided here.
    /// </summary>
    protected void onInitDone()
    {
        victoryConditions.level = level;
        if (level.victoryConditionType == Constants.VICTORY_CONDITION_COLLECT || level.victoryConditionType == Constants.VICTORY_CONDITION_MOVE_ITEMS_DOWN)
        {
            var ps = new List<Constants.VictoryConditionParam>();
            foreach (var p in level.victoryConditionParams)
            {
                var amount = p.param;
                // A param of 0 means the target is counted from the board. Each distinct
                // MainObject is counted once, even when it covers several tiles, and matching
                // pending generateItems are added. A type of 0 matches any param, so 5 on the
                // board plus 2 items gives an amount of 7.
                if (amount == 0)
                {
                    var objsChecked = new Dictionary<MainObject, bool>();

                    foreach (var ht in hexBoard.GetAllTilesFromBottom())
                    {
                        var tile = GetMainTile(ht.X, ht.Y);
                        if (tile != null && tile.Object != null && !objsChecked.ContainsKey(tile.Object))
                        {
                            objsChecked[tile.Object] = true;
                            if (tile.Object.Id == p.id)
                            {
                                if (tile.Object.Param == p.type || p.type == 0)
                                {
                                    amount++;
                                }
                            }
                        }
                    }

                    foreach (var item in generateItems)
                    {
                        if (item.id == p.id)
                        {
                            if (item.param == p.type || p.type == 0)
                            {
                                amount++;
                            }
                        }
                    }
                }
                // The level keeps its own params. The counted amount goes only into ps and into
                // the collect entry below.
                ps.Add(new Constants.VictoryConditionParam(p.id, p.type, amount));

                // The last argument records whether the amount was counted from the board rather
                // than set by the level.
                victoryConditions.collect.Add(new VictoryConditionCollectParam(p.id, p.type, 0, amount, p.param == 0));
                if (p.id == Constants.MAIN_TILE_OBJECT_MATCHABLE)
                {
                    collectAnyMatchables = true;
                }
            }

            // Plus bonuses are turned on only for collect levels, not for move-items-down levels.
            if (level.victoryConditionType == Constants.VICTORY_CONDITION_COLLECT)
            {
                addPlusBonuses = true;
            }
        }
        else if (level.victoryConditionType == Constants.VICTORY_CONDITION_DEFEAT_BOSS)
        {
            // Progress starts full: both current and maximum are set to the first param.
            victoryConditions.progressMax = victoryConditions.progressCurrent = level.victoryConditionParams[0].param;
        }
        else if (level.victoryConditionType == Constants.VICTORY_CONDITION_RESCUE_MATCHABLES ||
            level.victoryConditionType == Constants.VICTORY_CONDITION_FEED_SHARK ||
            level.victoryConditionType == Constants.VICTORY_CONDITION_RESCUE_BUBBLE)
        {
            // These goals start at 0 and have the first param as their maximum.
            victoryConditions.progressMax = level.victoryConditionParams[0].param;
            victoryConditions.progressCurrent = 0;
        }

        ui.Init(level);

        // generating items from setup data
        if (level.generateItems.type == Constants.GENERATE_ITEMS_TYPE_GAME_START_PARAMS)
        {
            // Objects of the typeParam id become carriers for generateItems. Items and objects are
            // paired at random, one of each per pass, until either list runs out, so leftover
            // items stay in generateItems.
            var objs = GetMainObjectsById(level.generateItems.typeParam, false);

            // for now, we can convert only the "normal" objects
            // to accommodate special objects, we need to move part of generateItem() logic here
            while (generateItems.Count > 0 && objs.Count > 0)
            {
                var item = Utils.GetRandomItemAndRemove(generateItems);
                var obj = Utils.GetRandomItemAndRemove(objs);
                obj.Param = item.id;
                obj.Param2 = item.param;
                obj.Param3 = item.param2;
            }
        }

        initializeDynamicDifficulty();

        clearRemoveTiles(0);

        initializeSeaweedBonuses(true);

        updateUI(false);


        if (!tutorialDisabled)
        {
            // When tutorials are disabled, the tutorial field is not reassigned here.
            tutorial = LevelTutorials.Instance.GetTutorial(level.id);
        }
        if (tutorial != null)
        {
            // Removes up to effectsDisabled entries from the front of addEffectsList and stops
            // early if the list empties.
            if (tutorial.effectsDisabled > 0)
            {
                var toRemove = tutorial.effectsDisabled;
                while (toRemove > 0 && addEffectsList.Count > 0)
                {
                    toRemove--;
                    addEffectsList.RemoveAt(0);
                }
            }
            if (tutorial.script != null)
            {
                tutorial.script.Init(this, tutorial, level.id);
            }
            // Shows the current turn. The bottom-start scroll below runs only when there is no
            // tutorial.
            initTutorialTurn();
        }
        else if (level.scrollInfo.initialDirection == Constants.SCROLL_INITIAL_DIRECTION_BOT)
        {
            // height is clamped inside scrollTo to height minus MAX_BOARD_HEIGHT. clearScroll then
            // hides all mist without animation.
            scrollTo(height, false, false);
            shouldScrollTop = true;
            clearScroll();
        }
    }

    /// <summary>
    /// The guard stops the same turn from being shown twice. Calling IncrementTurnIndex and then
    /// this method hides the old overlay and shows the next turn. Past the last turn it only hides,
    /// and lastTurnIndex stays unchanged.
    /// </summary>
    protected void initTutorialTurn()
    {
        if (lastTurnIndex == turnIndex) return;

        HideTutorialTurn();

        if (tutorial == null) return;
        if (turnIndex >= tutorial.turns.Count) return;

        var turn = tutorial.turns[turnIndex];
        ShowTutorialTurn(tutorial, turn);

        lastTurnIndex = turnIndex;
    }

    /// <summary>
    /// Places the hand 1000 units in front of tutorialHighlight, so a highlight has to exist
    /// already. It fades in over 0.7 s while a queue moves it between the hex and a point half a
    /// hex right and down.
    /// </summary>
    public void ShowTutorialHand(int x, int y)
    {
        var obj = Instantiate(Resources.Load("TutorialBoardHand")) as GameObject;
        obj.transform.parent = tutorialHighlightCont.transform;

        var sprite = obj.GetComponent<tk2dBaseSprite>();

        var pos = GetCenterPositionFromCoordinates(x, y);
        var objPos = new Vector3(pos.x, pos.y, -1000);
        objPos = mainTileCont.transform.TransformPoint(objPos);
        objPos.z = tutorialHighlight.transform.position.z - 1000;
        obj.transform.position = objPos;

        var posEnd = objPos + new Vector3(0.5f, -0.5f, 0) * HEX_X_DIFF;

        pTween.AddTween(obj, pTweenParams.BuildF(0, 1, 0.7f, pEasing.EaseType.easeOutSine, "ptuSpriteAlpha", null, false));
        var q = pQueue.AddQueue(obj, true);
        q.AddTween(obj, pTweenParams.Build3(posEnd, objPos, 0.5f, pEasing.EaseType.easeInCubic, "ptuPosition", null, false), 0.5f);
        q.AddTween(obj, pTweenParams.Build3(objPos, posEnd, 0.5f, pEasing.EaseType.easeOutCubic, "ptuPosition", null, false), 0.5f);

        tutorialHandCustom = obj;
    }

    /// <summary>
    /// Tutorial data uses downward y, so y values are negated. The creature calls HideTutorialTurn
    /// when it closes. The overlay objects are stored in fields so HideTutorialTurn can remove
    /// them.
    /// </summary>
    public void ShowTutorialTurn(LevelTutorialData tutorial, LevelTutorialData.Turn turn)
    {
        var obj = Instantiate(Resources.Load("TutorialCreature")) as GameObject;
        obj.transform.parent = tutorialHighlightCont.transform;
        obj.transform.localPosition = new Vector3(turn.creature.position.x, -turn.creature.position.y, -100);

        var tc = obj.GetComponent<TutorialCreature>();
        tc.Init(turn.creature, turn.text, HideTutorialTurn);
        tc.Appear();
        tutorialCreature = tc;

        var shape = turn.highlight.shape == TutorialHighlightData.Shape.Circle ? "TutorialHighlightCircle" : "TutorialHighlightRectangle";
        var objHighlight = Instantiate(Resources.Load(shape)) as GameObject;
        objHighlight.transform.parent = tutorialHighlightCont.transform;

        // Hex coordinates take priority over a pixel position, and negative values mean unset. If
        // both are unset, the highlight stays where it was instantiated.
        if (turn.highlight.hex.x >= 0 && turn.highlight.hex.y >= 0)
        {
            var pos = GetCenterPositionFromCoordinatesFraction(turn.highlight.hex.x, turn.highlight.hex.y);
            objHighlight.transform.position = mainTileCont.transform.TransformPoint(new Vector3(pos.x, pos.y, 0));
        }
        else if (turn.highlight.position.x >= 0 && turn.highlight.position.y >= 0)
        {
            objHighlight.transform.localPosition = new Vector3(turn.highlight.position.x, -turn.highlight.position.y, 0);
        }

        // Whatever placement was used, z is forced to the container's depth.
        var posHighlight = objHighlight.transform.position;
        posHighlight.z = tutorialHighlightCont.transform.position.z;
        objHighlight.transform.position = posHighlight;

        var th = objHighlight.GetComponent<TutorialHighlight>();
        th.Scale(turn.highlight.scale.x, turn.highlight.scale.y);
        th.Appear();
        tutorialHighlight = th;

        // tutorialHexes
        tutorialHexes = new List<GameObject>();
        // Match hexes are marked on mainTileCont at z 2000 and collected so HideTutorialTurn can
        // remove them.
        foreach (var hex in turn.matchHexes)
        {
            var pos = GetCenterPositionFromCoordinates(hex.x, hex.y);
            var hexObj = Instantiate(Resources.Load("TutorialHexHighlight5")) as GameObject;
            hexObj.transform.parent = mainTileCont.transform;
            hexObj.transform.localPosition = new Vector3(pos.x, pos.y, 2000);

            tutorialHexes.Add(hexObj);
        }

        // The hand animation appears only for a match of at least three hexes, and only when the
        // tutorial allows hands.
        if (turn.matchHexes.Count >= 3 && tutorial.showHands)
        {
            var handObj = Instantiate(Resources.Load("TutorialBoardHand")) as GameObject;
            handObj.transform.parent = tutorialHighlightCont.transform;

            var hand = handObj.GetComponent<TutorialBoardHand>();
            var positions = new List<Vector3>();
            foreach (var hex in turn.matchHexes)
            {
                var pos = GetCenterPositionFromCoordinates(hex.x, hex.y);
                var objPos = new Vector3(pos.x, pos.y, -1000);
                objPos = mainTileCont.transform.TransformPoint(objPos);
                // Depth is taken relative to the highlight created above, so the highlight has to
                // be created before the hand.
                objPos.z = tutorialHighlight.transform.position.z - 1000;
                positions.Add(objPos);
            }
            hand.Init(positions);
            hand.Show(true);

            tutorialHand = hand;
        }

        // True when the turn waits for a continue button or blocks matching.
        tutorialButton = turn.creature.continueButton || turn.disableMatching;
    }

    public void IncrementTurnIndex()
    {
        turnIndex++;
    }

    /// <summary>
    /// Each reference is cleared after its object is removed, so a second call does nothing for the
    /// creature, highlight and hands.
    /// </summary>
    public void HideTutorialTurn()
    {
        tutorialButton = false;

        if (tutorialCreature != null) tutorialCreature.Remove();
        tutorialCreature = null;

        if (tutorialHighlight != null) tutorialHighlight.Remove();
        tutorialHighlight = null;

        foreach (var obj in tutorialHexes)
        {
            obj.GetComponent<TutorialHexHighlight>().Remove();
        }

        tutorialHexes = new List<GameObject>();

        // Stops the custom hand's queue and tweens, then fades its alpha to 0 over 0.2 s with a
        // ptcDestroy callback.
        if (tutorialHandCustom != null)
        {
            pQueue.Stop(tutorialHandCustom);
            pTween.Stop(tutorialHandCustom, null);

            pTween.AddTween(tutorialHandCustom, pTweenParams.BuildF(tutorialHandCustom.GetComponent<tk2dBaseSprite>().color.a, 0, 0.2f, pEasing.EaseType.easeOutSine, "ptuSpriteAlpha", "ptcDestroy", false));
            tutorialHandCustom = null;
        }

        if (tutorialHand != null)
        {
            tutorialHand.Remove(true);
            tutorialHand = null;
        }
    }

    public float GetTileSize()
    {
        // Returns the horizontal spacing between hex centers.
        return HEX_X_DIFF;
    }
    #endregion

    #region Private and Protected methods

    public void QueueScrollTo(int pos)
    {
        // Replaces any pending scroll targets with this single position.
        scrollToQueue = new List<int> { pos };
    }

    /// <summary>
    /// On tall boards returns the full bottom row, and on move-items-down levels the
    /// removeAtBottomTiles list itself. Otherwise it returns an empty list.
    /// </summary>
    protected List<HexTile> getBottomArrowTiles()
    {
        var res = new List<HexTile>();
        if (isBoardTall)
        {
            res = hexBoard.GetFullBottomRow();
        }
        else if (level.victoryConditionType == Constants.VICTORY_CONDITION_MOVE_ITEMS_DOWN)
        {
            res = removeAtBottomTiles;
        }

        return res;
    }

    /// <summary>
    /// For each bottom hex, walks upward through Top neighbors to the first non-empty main tile.
    /// Columns with no such tile add nothing.
    /// </summary>
    protected List<HexTile> getFullBottomRow()
    {
        var res = new List<HexTile>();

        var row = hexBoard.GetFullBottomRow();
        foreach (var hex in row)
        {
            for (var h = hex; h != null; h = h.GetNeighbor(HexTile.Direction.Top, true))
            {
                var tile = GetMainTile(h.X, h.Y);
                if (tile != null && tile.Object.Type != MainObject.ObjectType.Empty)
                {
                    res.Add(h);
                    break;
                }
            }
        }

        return res;
    }

    /// <summary>
    /// Same upward walk as getFullBottomRow, limited to columns whose X lies between left and right
    /// inclusive.
    /// </summary>
    protected List<HexTile> getBottomRowRange(int left, int right)
    {
        var res = new List<HexTile>();

        var row = hexBoard.GetFullBottomRow();
        foreach (var hex in row)
        {
            if (left <= hex.X && hex.X <= right)
            {
                for (var h = hex; h != null; h = h.GetNeighbor(HexTile.Direction.Top, true))
                {
                    var tile = GetMainTile(h.X, h.Y);
                    if (tile != null && tile.Object.Type != MainObject.ObjectType.Empty)
                    {
                        res.Add(h);
                        break;
                    }
                }
            }
        }

        return res;
    }

    protected void clearScroll()
    {
        // Hides the mist on every hex at once, without animation.
        var hexes = hexBoard.GetAllTilesFromBottom();
        foreach (var hex in hexes)
        {
            var mistScript = mistTiles[getIndex(hex.X, hex.Y)];
            if (mistScript != null)
            {
                mistScript.Hide(false);
            }
        }
    }

    protected bool scrollTo(int pos, bool animate = true, bool force = false)
    {
        // The scroll limit is the number of rows beyond MAX_BOARD_HEIGHT, never below 0. For
        // example, height 20 with a maximum of 12 allows 8, so scrollTo(20) becomes 8.
        var maxScrollPosition = height - Constants.MAX_BOARD_HEIGHT;
        if (maxScrollPosition < 0)
        {
            maxScrollPosition = 0;
        }

        pos = Mathf.Min(pos, maxScrollPosition);

        // Returns false only for an animated, unforced call to the current position. Non-animated
        // calls are always applied.
        if (pos == hexBoard.ScrollPosition && animate && !force)
        {
            return false;
        }

        hexBoard.ScrollPosition = pos;

        var hexes = hexBoard.GetAllTilesFromBottom();
        foreach (var hex in hexes)
        {
            // Mist is hidden on hexes that GetTile returns with its flag set to true, and shown on
            // the others.
            var hideTile = (hexBoard.GetTile(hex.X, hex.Y, true) != null);

            var mistScript = mistTiles[getIndex(hex.X, hex.Y)];
            if (mistScript != null)
            {
                if (hideTile)
                {
                    mistScript.Hide(animate);
                }
                else
                {
                    mistScript.Show(animate);
                }
            }
        }

        var botRow = getBottomArrowTiles();
        foreach (var hex in botRow)
        {
            if (bottomArrows.ContainsKey(hex.X))
            {
                var arrow = bottomArrows[hex.X];
                var center = GetCenterPositionFromCoordinates(hex.X, hex.Y);
                var posDest = new Vector3(center.x, center.y, arrow.transform.localPosition.z);

                // Outside move-items-down levels, an arrow is hidden when its hex has no bottom
                // neighbor.
                if (hex.GetNeighbor(HexTile.Direction.Bot, false) == null && level.victoryConditionType != Constants.VICTORY_CONDITION_MOVE_ITEMS_DOWN)
                {
                    arrow.Hide(animate);
                }
                else
                {
                    arrow.Show(animate);
                }

                if (animate)
                {
                    pTween.AddTween(arrow.gameObject, pTweenParams.Build3(arrow.transform.localPosition, posDest, 0.5f, pEasing.EaseType.easeOutSine, 
                        "ptuLocalPosition", null, false));
                }
                else
                {
                    arrow.transform.localPosition = posDest;
                }
            }
        }


        // The board container's y is HEX_Y_DIFF times the row position, so pos 3 moves it up by
        // three rows. The move takes 1 s when animated.
        var posNext = new Vector3(boardCont.transform.localPosition.x, HEX_Y_DIFF * pos, boardCont.transform.localPosition.z);
        if (animate)
        {
            pTween.AddTween(boardCont, pTweenParams.Build3(boardCont.transform.localPosition, posNext, 1f, pEasing.EaseType.easeOutSine, "ptuLocalPosition", null, false));
        }
        else
        {
            boardCont.transform.localPosition = posNext;
        }

        return true;
    }

    /// <summary>
    /// Returns null without changes when the cell already holds a main tile. Empty ids build a
    /// static, stable empty object, while NONE clears the cell. Other ids are built as single or
    /// composite objects from the object table, and an unknown object type returns null.
    /// </summary>
    protected MainTile initMainTile(Constants.TileObject info, int x, int y)
    {
        var mainTile = GetMainTile(x, y);
        if (mainTile != null)
        {
            return null;
        }

        var pos = GetCenterPositionFromCoordinates(x, y);

        if (info.id == Constants.MAIN_TILE_OBJECT_EMPTY || info.id == Constants.MAIN_TILE_OBJECT_EMPTY_FALL_THROUGH)
        {
            mainTile = new MainTile(hexBoard);

            mainTile.SetPosition(x, y);
            mainTile.Type = MainTile.TileType.Empty;

            var mainObj = new MainObject(MainObject.ObjectType.Empty, info.id, 0, 0, info.generatedItem);
            mainObj.IsStatic = true;
            mainObj.IsStable = true;

            mainObj.InitSingle(mainTile);

            mainTile.Object = mainObj;

            SetMainTile(x, y, mainTile);

            return mainTile;
        }
        else if (info.id == Constants.MAIN_TILE_OBJECT_NONE)
        {
            SetMainTile(x, y, null);

            return null;
        }

        var objParams = Constants.getMAIN_TILE_OBJECTS()[info.id];
        if (objParams.objectType == Constants.TILE_OBJECT_TYPE_SINGLE)
        {
            return initTileSingle(info, objParams, x, y, mainTiles, mainTileCont, null, null);
        }
        else if (objParams.objectType == Constants.TILE_OBJECT_TYPE_COMPOSITE)
        {
            return initTileComposite(info, objParams, x, y, mainTiles, mainTileCont, null);
        }

        return null;
    }
    #endregion
}
