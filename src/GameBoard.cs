/*
 * Runs one hex-grid match board: it holds the board's tunable layout and timing values, its
 * flattened per-cell tile arrays and the game's turn, tutorial and powerup state, and it reacts to
 * "BoardEvent" messages from the event manager. Initialize must run first, because it sizes every
 * per-cell array to width * height, copies layout values and scene containers from the passed
 * parameter objects, and only at its end registers the board as a listener. HandleEvent then
 * dispatches on each event's action string, changing currentState and hasEnded and queuing timers,
 * windows and analytics. getInitMatchedGroupSimple counts same-valued connected tiles in raw level
 * data before any tile objects exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class GameBoard : GameBoardBase, IEventListener {
    /// <summary>
    /// Default layout spacing only; Initialize overwrites all three from BoardParams before
    /// anything else reads them.
    /// </summary>
    protected int HEX_X_OFFSET = 91;
    protected int HEX_X_DIFF = 137;
    protected int HEX_Y_DIFF = 158;

    protected const float DEFAULT_MOB_VELOCITY = 2.0f;

    protected float TILE_REMOVE_DELAY = 0.05f;
    protected float TILES_REMOVE_DELAY_AFTER = 0.4f;

    protected float TOP_SPACE_DIFF = 10;
    protected float TOP_BOT_SPACE = 145.0f;
    protected float TOP_SPACE_SCROLL = 120.0f;
    protected int MIN_MATCH_TILES = 3;
    protected int MIN_CANCEL_BUTTON_TILES = 6;
    protected float MOVE_SIDE_PROBABILITY = 0.333f;

    protected int MINIMUM_SEAWEED_BONUS = 2;

    protected int POWERUP_HIGHLIGHT_TURNS = 5;

    protected int MAX_GENERATED_HELP_WIN = 5;

    /// <summary>
    /// Scene containers start null and are all assigned from GameObjectParams in Initialize, so no
    /// method that touches them may run before it.
    /// </summary>
    protected GameObject boardCont = null;
    protected GameObject boardInitCont = null;
    protected GameObject shakeCont = null;
    protected GameObject bgCont = null;
    protected tk2dStaticSpriteBatcher bgBatcher = null;
    protected tk2dStaticSpriteBatcher bgBatcherBg = null;
    protected GameObject bgTileCont = null;
    protected GameObject mainTileCont = null;
    protected GameObject fgTileCont = null;
    protected GameObject selectCont = null;
    protected GameObject effectHighlightCont = null;
    protected GameObject effectTriggerCont = null;
    protected GameObject effectsCont = null;
    protected GameObject cloudCont = null;
    protected GameObject tutorialHighlightCont = null;
    protected Camera cam;
    protected Dictionary<int, BottomArrowScript> bottomArrows = new Dictionary<int, BottomArrowScript>();
    protected List<GameObject> glitterObjs = new List<GameObject>();

    /// <summary>
    /// The board is stored flat: each per-cell array below has width * height entries, and getIndex
    /// maps an (X, Y) hex to a slot.
    /// </summary>
    protected int width;
    protected int height;
    protected HexBoard hexBoard;
    protected MainTile[] mainTiles;

    protected MainTile[] bgTiles;
    protected MainTile[] fgTiles;

    protected Constants.Level level = null;

    protected List<GameObject> hexTileObjs = new List<GameObject>();
    protected List<Vector3> hexTileBgs = new List<Vector3>();
    protected EffectHighlightScript[] effectHighlightTiles;
    protected MistScript[] mistTiles;

    protected List<HexTile> generators = new List<HexTile>();
    protected List<HexTile> removeAtBottomTiles = new List<HexTile>();

    /// <summary>
    /// Starts in Init; event handling switches it, for example to Play after an anemone or bubble
    /// is added, and gates the settings window, powerup cancel and the CanAddPowerup answer on it.
    /// </summary>
    protected GameState currentState = GameState.Init;
    protected GameState nextState = GameState.Play;

    protected bool isBoardTall = false;
    protected int TALL_DYNAMIC_DIFFICULTY_MAX = 5;

    protected int FINAL_SPLASH_FAST_MOVES = 6;
    protected bool isFinalSplashFast = false;

    protected HexTile.Gravity gravity = HexTile.Gravity.Top;
    protected List<EffectQueue> initEffectQueue = new List<EffectQueue>();

    protected List<AddEffectInfo> addEffectsList = new List<AddEffectInfo>();

    protected bool matchedEffectsTriggerInPlace = false;
    protected bool addedEffectsCanBeActivatedImmediately = false;
    protected bool addPlusBonuses = false;
    protected TileRemoveInfo[] tileRemoveBoard;
    protected TileShuffleInfo[] tileShuffleBoard;
    protected bool removeBoardChanged = false;
    protected float timeLeft = 0;
    protected int waitingAnimations = 0;
    protected int waitingAnimationsPriority = 0;
    protected bool[] positionsUpdated;

    protected float tileAcceleration = 0;
    protected float tileMaxSpeed = 0;

    protected bool pointerIsDown = false;
    protected bool pointerIsDownVirtual = false;
    protected bool pointerIsDownVirtualTriggered = false;
    protected bool cannotSelect = false;
    protected Vector2 lastPointerPosition = Vector2.zero;
    protected List<MainTile> removedTilesListBase = new List<MainTile>();
    protected List<MainTile> selectedTilesList = new List<MainTile>();
    protected List<GameObject> connectionsList = new List<GameObject>();
    protected MainTile selectedTile;
    protected System.Action shuffleCallback;
    protected System.Action stateCallback;
    /// <summary>
    /// True until the board is playable; the "Start" event clears it at once unless an initial
    /// scroll is needed, and the out-of-turns and add-anemone or add-bubble events clear it again.
    /// </summary>
    protected bool hasEnded = true;

    protected HexSelectionScript hexSelection;
    protected int powerupId;
    protected EffectTriggerScript lastEffectTrigger;
    protected bool effectConnectSoundActivated = false;

    protected bool shuffleStarting = true;
    protected bool firstShuffle = true;
    protected bool postShuffleStarting = true;

    protected List<int> scrollToQueue = new List<int>();

    protected bool shuffleSounds = false;

    protected float helpActionTime = 0;
    protected float HELP_ACTION_TIMEOUT_FIRST = 7.0f;
    protected float HELP_ACTION_TIMEOUT = 20.0f;

    protected List<HexTile> helpTiles = null;
    protected TutorialBoardHand helpHand = null;

    protected bool isFirst = true;
    protected int lastTurnIndex = -1;
    protected int turnIndex;

    protected TutorialCreature tutorialCreature = null;
    protected TutorialHighlight tutorialHighlight = null;
    protected TutorialBoardHand tutorialHand = null;
    protected GameObject tutorialHandCustom = null;
    protected List<GameObject> tutorialHexes = new List<GameObject>();
    protected bool tutorialButton = false;
    //scripted tutorial data placed here
    protected LevelTutorialData tutorial = null;
    protected bool tutorialDisabled = false;

    protected bool collectAnyMatchables = false;

    /// <summary>
    /// Filled in Initialize with the matchable types a collect victory asks for, or every level
    /// matchable when none apply.
    /// </summary>
    protected List<int> matchablesInk = new List<int>();

    /// <summary>
    /// Powerups handed to Initialize are copied here; a non-empty list also sets tutorialDisabled.
    /// </summary>
    protected List<int> powerupsQueue = new List<int>();

    protected VictoryConditions victoryConditions = new VictoryConditions();

    protected bool tmpCrossEffectEnabled = false;
    protected GameObject tmpCrossEffect = null;
    protected MainEffectScript tmpCrossEffectScript = null;

    /// <summary>
    /// turnsLeft and numTurnsTotal both start at the level's move count; InitFinalSplash compares
    /// turnsLeft with FINAL_SPLASH_FAST_MOVES.
    /// </summary>
    protected int turnsLeft;
    protected int currentTurn;
    protected int numTurnsTotal;
    protected int score;
    protected NormalBoardUI ui;

    protected PowerupContScript powerContScript;
    protected Point powerContTarget;

    protected int gameEndTurnsLeft = 0;

    protected bool shouldScrollTop = false;

    /// <summary>
    /// The two params are copied onto the bubble item that the "AddBubble" event re-creates, and
    /// that event resets bubbleLost to false.
    /// </summary>
    protected bool bubbleLost;
    protected int bubbleLostParam1;
    protected int bubbleLostParam2;

    protected int currentLevelTry = 1;
    protected bool currentLevelTryUpdated = false;
    protected float timeElapsed = 0.0f;
    protected int turn5PowerupsAdded = 0;
    protected bool powerupsHighlighted = false;

    protected List<int> powerupsAdded = new List<int>();

    protected List<int> boostersAdded = new List<int>();

    protected DynamicDifficultyInfo dynamicDifficulty = new DynamicDifficultyInfo();
    protected Constants.DifficultyItem levelDifficulty = null;

    protected List<Constants.GenerateItemsInfoItem> generateItems = new List<Constants.GenerateItemsInfoItem>();
    protected Dictionary<int, List<Constants.GenerateItemsInfoItem>> queueGenerateItems = new Dictionary<int, List<Constants.GenerateItemsInfoItem>>();

    protected int generateItemsParam = 0;

    protected bool powerupsHighlightedLocal = false;

    /// <summary>
    /// Receives only events registered under "BoardEvent" in Initialize; actions it does not
    /// recognise fall through every branch and are ignored.
    /// </summary>
    void IEventListener.HandleEvent(IEvent e)
    {
        // A direct cast, so a non-BoardEvent arriving here throws InvalidCastException rather than
        // being skipped.
        BoardEvent boardEvent = (BoardEvent)e;
        if (boardEvent.action.Equals("Start"))
        {
            GUIUtils.ShowBoardUI();
            oncePerTurnClear(true);
            removeHelpAction();
            this.helpTiles = null;
            // With an initial scroll, play waits for onInitialScroll after a 0.5 s timer on
            // boardCont; otherwise the board becomes active at once and pending powerups are
            // checked.
            if (this.shouldScrollTop)
            {
                ThreadsafeTimer.Add(this.boardCont).Later(0.5f, delegate(object obj)
                {
                    this.onInitialScroll(obj);
                }, null);
            }
            else
            {
                this.hasEnded = false;
                this.checkPowerups();
            }
        }
        else if (boardEvent.action.Equals("PreStart"))
        {
            if (this.shouldScrollTop)
            {
                // Delayed 0.8 s, longer than the 0.5 s scroll delay of "Start", so the bottom
                // window appears after the scroll has begun.
                ThreadsafeTimer.Add(this.boardCont).Later(0.8f, delegate(object obj)
                {
                    EventManager.Instance.QueueEvent(new WindowEvent("GetBottom", "Show", 0, 0, 0, 0));
                }, null);
            }
        }
        else if (boardEvent.action.Equals("ShowSettings"))
        {
            // Settings open only during Play, so a request in any other state is dropped silently.
            if (this.currentState == GameState.Play)
            {
                EventManager.Instance.QueueEvent(new WindowEvent("SettingsWindow", "Show", true, this.level.id, 0));
            }
        }
        else if (boardEvent.action.Equals("OnPause"))
        {
            this.checkRemoveTiles(true);
        }
        else if (boardEvent.action.Equals("AddPowerup"))
        {
            // checkRemoveTiles(true) runs before the powerup is added; the tutorial script, if
            // any, is told afterwards.
            this.checkRemoveTiles(true);
            this.addPowerup(boardEvent.param, false);
            if (this.tutorial != null && this.tutorial.script != null)
            {
                this.tutorial.script.OnPowerupAdded(boardEvent.param);
            }
        }
        else if (boardEvent.action.Equals("AddPowerupForce"))
        {
            this.checkRemoveTiles(true);
            this.addPowerup(boardEvent.param, true);
        }
        else if (boardEvent.action.Equals("PowerupUsed"))
        {
            if (this.tutorial != null && this.tutorial.script != null && this.tutorial.script is TutorialScriptPowerup)
            {
                // The callback answers whether the tutorial makes this powerup free; without a
                // powerup tutorial it always answers false. Analytics and the challenge counter
                // are updated in both cases, after the callback.
                boardEvent.callback((this.tutorial.script as TutorialScriptPowerup).IsPowerupFree(boardEvent.param));
            }
            else
            {
                boardEvent.callback(false);
            }
            AnalyticsManager.Instance.PowerupUsed(boardEvent.param, this.level.id);
            GameManager.Instance.Challenge.PowerupUsed();
        }
        else if (boardEvent.action.Equals("OutOfTurnsAdd"))
        {
            // The force flag true is passed here, and hasEnded is cleared so play can resume after
            // the extra moves.
            this.addPowerup(Constants.POWERUP_TURNS5, true);
            this.hasEnded = false;
        }
        else if (boardEvent.action.Equals("OutOfTurnsAdd2"))
        {
            this.addPowerup(Constants.POWERUP_TURNS_WHEEL, true);
            this.hasEnded = false;
        }
        else if (boardEvent.action.Equals("AddAnemone"))
        {
            this.hasEnded = false;
            // The anemone item sets only id, so count and params keep their defaults; the state is
            // forced to Play before the generate check runs.
            Constants.GenerateItemsInfoItem item = new Constants.GenerateItemsInfoItem();
            item.id = Constants.MAIN_TILE_OBJECT_ANEMONE;
            this.AddGenerateItem(Constants.GENERATE_ITEMS_GENERATE_TYPE_RANDOM_ON_SCREEN, item);
            this.currentState = GameState.Play;
            this.checkGenerateItemsOnBoard();
        }
        else if (boardEvent.action.Equals("AddBubble"))
        {
            this.hasEnded = false;
            this.bubbleLost = false;
            Constants.GenerateItemsInfoItem item = new Constants.GenerateItemsInfoItem();
            item.id = Constants.MAIN_TILE_OBJECT_BUBBLE;
            item.param = this.bubbleLostParam1;
            item.param2 = this.bubbleLostParam2;
            // Placement depends on the level's generate settings: if either type param is non-zero
            // (for example 0 and 3), bubbles use the bottom-range type; only when both are 0 do
            // they use the plain bottom type.
            int generateType = (this.level.generateItems.generateTypeParam1 != 0 || this.level.generateItems.generateTypeParam2 != 0) ? Constants.GENERATE_ITEMS_GENERATE_TYPE_SCREEN_BOTTOM_RANGE : Constants.GENERATE_ITEMS_GENERATE_TYPE_SCREEN_BOTTOM;
            this.AddGenerateItem(generateType, item);
            this.currentState = GameState.Play;
            this.checkGenerateItemsOnBoard();
        }
        else if (boardEvent.action.Equals("OutOfTurnsQuit"))
        {
            this.sendAnalyticsLevelFailed("moves", true);
        }
        else if (boardEvent.action.Equals("NoPossibleTurnsQuit"))
        {
            this.sendAnalyticsLevelFailed("no_possible_moves", true);
        }
        else if (boardEvent.action.Equals("SelectPowerup"))
        {
            this.checkRemoveTiles(true);
            this.addSelectPowerup(boardEvent.param);
            if (this.tutorial != null && this.tutorial.script != null)
            {
                this.tutorial.script.OnPowerupSelected(boardEvent.param);
            }
        }
        else if (boardEvent.action.Equals("CancelPowerupSelection"))
        {
            // Cancelling only acts while a powerup target is being chosen, so a late cancel cannot
            // knock the board out of another state.
            if (this.currentState == GameState.SelectPowerup)
            {
                this.removeHexSelection(true, true);
                this.currentState = GameState.Play;
            }
        }
        else if (boardEvent.action.Equals("CanAddPowerup"))
        {
            boardEvent.callback(this.currentState == GameState.Play);
        }
        else if (boardEvent.action.Equals("CheckFinalSplash"))
        {
            // A tutorial that turns off the final splash skips straight to finalSplashFinish; with
            // no tutorial, or one that allows it, the splash is started.
            if (tutorial != null && !tutorial.finalSplash)
            {
                finalSplashFinish();
            }
            else
            {
                initFinalSplash();
            }
        }
        else if (boardEvent.action.Equals("LevelCompletedCallback"))
        {
            levelDoneWindow();
        }
        else if (boardEvent.action.Equals("InitFinalSplash"))
        {
            // Strictly greater: with 7 moves left the splash runs fast, while 6 or fewer keeps the
            // normal pace.
            this.isFinalSplashFast = this.turnsLeft > FINAL_SPLASH_FAST_MOVES;
            doFinalSplash();
        }
        else if (boardEvent.action.Equals("QuitGame"))
        {
            // Marks the game done and inactive before the map is shown, then reports the failure
            // as "quit".
            this.currentState = GameState.Done;
            this.hasEnded = true;
            GameUtils.GameActive = false;
            GUIUtils.ReturnToMap();
            AudioMgr.Instance.PlayMenu();
            this.sendAnalyticsLevelFailed("quit", true);
            // A positive param reopens level selection for the same level on top of the map.
            if (boardEvent.param > 0)
            {
                GUIUtils.ShowSelectLevel(this.level.id, true, true, true);
            }
        }
    }

    /******************************* INIT *********************************/

    public void Initialize(Constants.Level level, BoardParams boardParams, GameObjectParams goParams, List<int> powerups, NormalBoardUI ui, List<int> boosters)
    {
        // Must be called once before any other board method; the listener is registered last, so
        // no BoardEvent reaches a half-built board.
        boostersAdded = boosters;
        width = level.width;
        height = level.height;
        hexBoard = new HexBoard(width, height, HexTile.Gravity.Top);

        // Both movement values are given in hex heights and scaled to pixels here; for example
        // acceleration 2 with hexYDiff 158 gives 316.
        this.tileAcceleration = boardParams.acceleration * boardParams.hexYDiff;
        this.tileMaxSpeed = boardParams.maxSpeed * boardParams.hexYDiff; 

        this.level = level;

        this.HEX_X_OFFSET = boardParams.hexXOffset;
        this.HEX_X_DIFF = boardParams.hexXDiff;
        this.HEX_Y_DIFF = boardParams.hexYDiff;

        this.matchedEffectsTriggerInPlace = boardParams.matchedEffectsTriggerInPlace;
        this.addedEffectsCanBeActivatedImmediately = boardParams.addedEffectsCanBeActivatedImmediately;
        this.addPlusBonuses = boardParams.addPlusBonuses;
        this.addEffectsList = boardParams.addEffectsList;

        // Every per-cell array is sized width * height, so a 9 x 10 level gives 90 slots each.
        positionsUpdated = new bool[width * height];
        mainTiles = new MainTile[width * height];
        bgTiles = new MainTile[width * height];
        fgTiles = new MainTile[width * height];
        tileRemoveBoard = new TileRemoveInfo[width * height];
        tileShuffleBoard = new TileShuffleInfo[width * height];
        effectHighlightTiles = new EffectHighlightScript[width * height];
        clear2dArrayEH(effectHighlightTiles, null);
        mistTiles = new MistScript[width * height];
        clear2dArrayMS(mistTiles, null);

        boardCont = goParams.boardCont;
        boardInitCont = goParams.boardInitCont;
        shakeCont = goParams.shakeCont;
        bgCont = goParams.bgCont;
        bgBatcher = goParams.bgBatcher;
        bgBatcherBg = goParams.bgBatcherBg;
        bgTileCont = goParams.bgTileCont;
        mainTileCont = goParams.mainTileCont;
        fgTileCont = goParams.fgTileCont;
        selectCont = goParams.selectCont;
        effectHighlightCont = goParams.effectHighlightCont;
        effectTriggerCont = goParams.effectTriggerCont;
        effectsCont = goParams.effectsCont;
        cloudCont = goParams.cloudCont;
        tutorialHighlightCont = goParams.tutorialHighlightCont;

        cam = goParams.cam;
        // Boards taller than Constants.MAX_BOARD_HEIGHT are treated as tall.
        isBoardTall = height > Constants.MAX_BOARD_HEIGHT;

        // Pre-warms 20 pooled objects for each matchable id so that early spawns use pooled
        // objects.
        foreach (int matchableId in GetAllMatchableIds())
        {
            ObjectPool.Instance.PreinitItem(MainObject.GetObjectNameById(Constants.MAIN_TILE_OBJECT_MATCHABLE, matchableId), 20);
        }

        clear2dArrayMT(mainTiles, null);
        clear2dArrayMT(bgTiles, null);
        clear2dArrayMT(fgTiles, null);
        this.ui = ui;

        // Both counters start equal, so later turnsLeft changes can be measured against the
        // original total.
        this.numTurnsTotal = this.turnsLeft = GameUtils.GetLevelMoves(level);
        this.generateItems = new List<Constants.GenerateItemsInfoItem>();
        this.generateItemsParam = 0;
        foreach (Constants.GenerateItemsInfoItem item in level.generateItems.items)
        {
            // Every item is added at least once: a count of 0 or less still gives one entry, and a
            // count of 3 adds the same item reference three times.
            int count = Mathf.Max(1, item.count);
            for (int j = 0; j < count; ++j)
            {
                this.generateItems.Add(item);
            }
        }

        if (powerups.Count > 0)
        {
            tutorialDisabled = true;
            powerupsQueue = new List<int>(powerups);
        }

        // Reads the stored try count for this level id from GameManager.
        currentLevelTry = GameManager.Instance.GetLevel(this.level.id).tries;

        matchablesInk = new List<int>();
        // Only collect-matchable conditions whose type the level actually uses count; for example,
        // targets {2, 5} with level matchables {1, 2, 3} give [2].
        if (level.victoryConditionType == Constants.VICTORY_CONDITION_COLLECT)
        {
            foreach (Constants.VictoryConditionParam condition in level.victoryConditionParams)
            {
                if (condition.id == Constants.MAIN_TILE_OBJECT_MATCHABLE && level.matchables.Contains(condition.type))
                {
                    matchablesInk.Add(condition.type);
                }
            }
        }
        // When no condition qualified, ink falls back to a copy of every matchable in the level.
        if (matchablesInk.Count <= 0)
        {
            matchablesInk = new List<int>(level.matchables);
        }

        EventManager.Instance.AddListener(this, "BoardEvent");
    }

    public void OnDestroy()
    {
        // Removes every registration this board made, undoing the AddListener in Initialize.
        EventManager.Instance.RemoveAllListeners(this);
    }

    /******************************* UTILS ********************************/

    protected bool canInitTileBeMatchedSimple(Constants.TileObject mainTile, Constants.TileObject fgTile)
    {
        // A cell takes part only if it holds a plain or ink matchable and its foreground is not
        // ice; the matchable's param is compared separately by the caller.
        return (mainTile.id == Constants.MAIN_TILE_OBJECT_MATCHABLE || mainTile.id == Constants.MAIN_TILE_OBJECT_MATCHABLE_INK) && !(fgTile.id == Constants.FOREGROUND_TILE_OBJECT_ICE);
    }

    /// <summary>
    /// Breadth-first flood fill over the level's raw tile arrays (the parameters, which shadow the
    /// fields of the same name), counting cells connected to originalTile that share its param and
    /// pass canInitTileBeMatchedSimple.
    /// </summary>
    protected int getInitMatchedGroupSimple(HexTile originalTile, Constants.TileObject[] mainTiles, Constants.TileObject[] fgTiles)
    {
        // The origin's param is the value every group member must match; the origin itself is not
        // re-checked against the matchable rule.
        int param = mainTiles[getIndex(originalTile.X, originalTile.Y)].param;

        // Acts as the visited set; the origin is inserted first so a neighbour can never count it
        // a second time.
        Dictionary<HexTile, bool> foundTiles = new Dictionary<HexTile, bool>();
        foundTiles.Add(originalTile, true);

        List<HexTile> testNeighbors = new List<HexTile>();
        testNeighbors.Add(originalTile);

        int count = 1;

        while (testNeighbors.Count > 0)
        {
            HexTile t = testNeighbors[0];
            // Taking from the front makes the list a FIFO queue, which gives breadth-first order;
            // the final count would be the same in any order.
            testNeighbors.RemoveAt(0);
            foreach (HexTile n in t.GetNeighbors(null, true))
            {
                Constants.TileObject mainTile = mainTiles[getIndex(n.X, n.Y)];
                Constants.TileObject fgTile = fgTiles[getIndex(n.X, n.Y)];

                // Each cell is added to foundTiles as it is enqueued, not when dequeued, so a cell
                // reachable from two group members is counted once.
                if (canInitTileBeMatchedSimple(mainTile, fgTile) && mainTile.param == param && !foundTiles.ContainsKey(n))
                {
                    count++;
                    testNeighbors.Add(n);
                    foundTiles[n] = true;
                }
            }
        }

        // The count includes the origin; an isolated tile returns 1, and a row of three equal
        // neighbours returns 3.
        return count;
    }
}
