/*
 * Drives mobile startup. Start restores GameData from MobilePrefs, begins server synchronization,
 * starts loading the map scene additively and initializes Facebook and AppsFlyer tracking. Update
 * waits for the map load and broadcasts a full value update once. It then either loads the first
 * level's scene, when its tutorial is unfinished, or plays menu music and removes itself. On the
 * tutorial path the board starts only after both the scene load and a WindowEvent named after this
 * object with action Call. The progress bar's clip width tracks the map load.
 */
using UnityEngine;

public class InitScript : SafeEventListener {
  public Camera cam;
  public tk2dClippedSprite progressFg;
  protected AsyncOperation async;
  protected AsyncOperation asyncTutorial;
  protected bool valuesUpdated;
  protected bool levelLoaded;
  public static bool INITIALIZING = false;
    
  private void Awake() {
    // register listeners
    EventManager.Instance.AddListener(this, "WindowEvent");

    // adjust the orthographic size if screen is too tall to fit the level width
    float aspectRatio = (float)Screen.width / (float)Screen.height;
    float targetAspect = 3f / 4f;
    // Screens narrower than 3:4 grow the orthographic size, e.g. a 9:16 portrait screen, aspect
    // 0.5625, scales by 0.75/0.5625, about 1.33.
    if (aspectRatio < targetAspect) {
      cam.orthographicSize *= targetAspect / aspectRatio;
    }
  }
  
  /// <summary>
  /// Only WindowEvent is registered in Awake, so the cast holds; the event name is compared with
  /// this GameObject's name.
  /// </summary>
  protected override void HandleEvent(IEvent e) {
    WindowEvent we = (WindowEvent) e;
    if (we.name.Equals(this.name) && we.action.Equals("Call")) {
      Utils.DebugLog("Level Loaded");
      this.levelLoaded = true;
    }
  }

  private void Start() {
    INITIALIZING = true;
    GUIWindowHorizontal.ClearWindowsOpen();
    GameManager.Instance.Init(GameData.Deserialize(Json.Deserialize(MobilePrefs.Instance.GameDataString)));
    ConnectionManager.Instance.Synchronize();
    this.async = Application.LoadLevelAdditiveAsync("map2");
    GameUtils.CheckUpdatedLevels();
    GameUtils.GameActive = false;
    // progress bar
    this.progressFg.ClipRect = new Rect(0.0f, 0, 0f, 1f);

    Prime31.FacebookCombo.init();
    AppsFlyer.setAppsFlyerKey(Config.APPSFLYER_KEY);
    AppsFlyer.trackAppLaunch();
    AppsFlyer.setCurrencyCode("USD");
    // identify registered users by their user id
    if (MobilePrefs.Instance.IsUserRegistered) {
      AppsFlyer.setCustomerUserID(MobilePrefs.Instance.UserId.ToString());
    }
    AppsFlyer.getConversionData();

    AppsFlyer.loadConversionData("AppsFlyerCallback", "didReceiveConversionData");
  }

  private void Update () {
    // load first level on menu load
    if (this.async != null && this.async.isDone && !valuesUpdated) {
      // valuesUpdated limits the ALL update to a single broadcast.
      EventManager.Instance.QueueEvent(new ValueUpdateEvent(ValueUpdateEvent.ALL, true, 0, 0));      
      valuesUpdated = true;     
    }
    if (this.async != null && this.async.isDone) {
      AnalyticsManager.Instance.Nop();
      
      // GameActive is assigned before ActiveGameId because its setter zeroes the id.
      if (!GameManager.Instance.IsTutorialDone(Constants.FIRST_LEVEL)) {        
        EventManager.Instance.QueueEvent(new WindowEvent("BlurCamera", "Show", 1, 0, 0, 0)); 
        EventManager.Instance.QueueEvent(new WindowEvent("Map", "Hide", 0, 0, 0, 0));
        GUIUtils.HideMapUI(false);
        GameUtils.GameActive = true;
        GameUtils.ActiveGameId = Constants.FIRST_LEVEL;
        NormalBoardInit.LEVEL = Constants.FIRST_LEVEL;
        NormalBoardInit.POWERUPS = new System.Collections.Generic.List<int>();
        Application.backgroundLoadingPriority = ThreadPriority.Low;       
        this.asyncTutorial = Application.LoadLevelAdditiveAsync("normal");
        // Clearing async stops this branch and the progress updates from running again.
        this.async = null;
      }
      else {
        AudioMgr.Instance.PlayMenu();
        selfDestruct();
      }
      this.progressFg.ClipRect = new Rect(0.0f, 0, 1f, 1f);
    }
    // levelLoaded is set by HandleEvent, so the board starts only after a matching WindowEvent has
    // arrived.
    if (this.asyncTutorial != null && this.asyncTutorial.isDone && this.levelLoaded) {
      Utils.DebugLog("Destroying InitScript");
      EventManager.Instance.QueueEvent(new BoardEvent("Start", 0, null));
      AudioMgr.Instance.PlayLevel(true, false);
      selfDestruct();
    }
    // update progress bar
    if (this.async != null) {
      this.progressFg.ClipRect = new Rect(0.0f, 0, this.async.progress, 1f);
    }
  }
  
  /// <summary>
  /// Clears INITIALIZING and, outside the editor, unloads the progress bar's sprite collection
  /// textures before destroying this object.
  /// </summary>
  protected void selfDestruct() {
    INITIALIZING = false;
    if (!Application.isEditor) {
      progressFg.Collection.UnloadTextures();
    }
    Destroy(gameObject);
  }
}
