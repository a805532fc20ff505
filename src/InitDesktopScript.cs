/*
 * Boots the desktop build. Awake resets window and level state, then Update polls each frame until
 * FlashManager has its parameters and GAME_DATA parses into a valid sync result for a real user.
 * That result seeds the connection ids, GameManager, friends, messages and level updates once.
 * Half a second later the map scene loads additively, and either the first level's board starts,
 * when its tutorial is not done, or menu music plays. Either path clears INITIALIZING, destroys
 * this object and calls FlashManager.LoadingDone.
 */
using UnityEngine;
using System.Collections;

public class InitDesktopScript : MonoBehaviour {  
  protected bool getGameData = true;
  public static bool INITIALIZING = false;
    
  private void Awake() {
    Utils.DebugLog("Levels: %d", Application.levelCount);
    INITIALIZING = true;
    Application.backgroundLoadingPriority = ThreadPriority.Low;
    GUIWindowHorizontal.ClearWindowsOpen();
    GameUtils.CheckUpdatedLevels();
    GameUtils.GameActive = false;
  }

  private void Update() {
    if(FlashManager.Instance.paramsInitialized && getGameData) {
      SyncResult result = null;
      try {
        // Parse failures are swallowed and leave result null, so the next frame tries again.
        result = SyncResult.Deserialize(Json.Deserialize(FlashManager.Instance.GAME_DATA));
      }
      catch {}
      if (result == null || result.data == null || !result.data.isValid || result.data.userId == Constants.USER_NONE) {
        return;
      }
      
      ConnectionManager.Instance.SessionId = result.sessionId;
      ConnectionManager.Instance.GameDataSessionId = result.gameSessionId;
      ConnectionManager.Instance.IsSynchronized = true;
      // Server timestamps are converted with TsToAbsolute before GameManager receives them.
      result.data.lastLifeTime = Utils.TsToAbsolute(result.data.lastLifeTime);
      result.data.lastLifeTimeFb = Utils.TsToAbsolute(result.data.lastLifeTimeFb);
      GameManager.Instance.Init(result.data);
      // Friends and messages are replaced only when the sync carries some.
      if (result.friends != null && result.friends.Count > 0) {
        GameManager.Instance.Friends = result.friends;
      }
      if (result.messages != null && result.messages.Count > 0) {
        GameManager.Instance.Messages = result.messages;
      }
      if (result.levels != null && result.levels.Count > 0) {
        foreach (Constants.LevelUpdate level in result.levels) {
          GameUtils.AddUpdatedLevel(level);
        }
      }
      
      // Stops the data from being applied a second time.
      getGameData = false;

      ThreadsafeTimer.Instance.Later(0.5f, delegate(object obj) { StartCoroutine(initMap()); }, null);
    }
  }
  
  private IEnumerator initNormal() {
    yield return Application.LoadLevelAdditiveAsync("normal");
    EventManager.Instance.QueueEvent(new BoardEvent("Start", 0, null));
    AudioMgr.Instance.PlayLevel(true, false);
    INITIALIZING = false;
    // Destroy takes effect at the end of the frame, so the LoadingDone call below still runs.
    Destroy(gameObject);
    FlashManager.Instance.LoadingDone();
  }

  private IEnumerator initMap() {
    yield return Application.LoadLevelAdditiveAsync("map2");
    Utils.DebugLog("initMap: Sending ValueUpdateEvent.ALL");
    EventManager.Instance.QueueEvent(new ValueUpdateEvent(ValueUpdateEvent.ALL, true, 0, 0));
    Utils.DebugLog("InitDesktopScript done");
    AnalyticsManager.Instance.Nop();

    if (!GameManager.Instance.IsTutorialDone(Constants.FIRST_LEVEL)) {
      EventManager.Instance.QueueEvent(new WindowEvent("BlurCamera", "Show", 1, 0, 0, 0));
      EventManager.Instance.QueueEvent(new WindowEvent("Map", "Hide", 0, 0, 0, 0));
      GUIUtils.HideMapUI(false);
      // GameActive must be set before ActiveGameId because its setter resets the id to 0.
      GameUtils.GameActive = true;
      GameUtils.ActiveGameId = Constants.FIRST_LEVEL;
      NormalBoardInit.LEVEL = Constants.FIRST_LEVEL;
      NormalBoardInit.POWERUPS = new System.Collections.Generic.List<int>();
      ThreadsafeTimer.Instance.Later(0.5f, delegate(object obj) { StartCoroutine(initNormal()); }, null);
    }
    else {
      AudioMgr.Instance.PlayMenu();    
      INITIALIZING = false;
      Destroy(gameObject);
      FlashManager.Instance.LoadingDone();
    }
  }
}
