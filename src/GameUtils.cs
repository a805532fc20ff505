/*
 * Static helpers that read the game's constant tables and saved player state to answer gameplay
 * questions: lives refill time, whether a powerup or booster is usable, level lookup, display
 * names, prices and star progress. Level data flows from Constants through GetLevel, which lays
 * the newest stored update from MobilePrefs.UpdatedLevels over the built-in level.
 * CheckUpdatedLevels prunes that stored list and AddUpdatedLevel merges into it. Per-level tuning
 * comes in A and B pairs, and each of the GetLevel moves, star and difficulty getters picks one
 * side through GetVariant. The static gameActive and activeGameId fields hold the current game
 * across scenes.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameUtils {
  /// <summary>
  /// Id of the level being played. It is zeroed whenever GameActive is assigned, so callers must
  /// set GameActive first and ActiveGameId after it, as both startup scripts do.
  /// </summary>
  private static int activeGameId;
  private static bool gameActive = false;
  public static bool GameActive {
    get {
      return gameActive;
    }
    // Assigning either value also clears activeGameId and queues a LIVES ValueUpdateEvent for
    // listeners.
    set {
      gameActive = value;
      activeGameId = 0;
      EventManager.Instance.QueueEvent(new ValueUpdateEvent(ValueUpdateEvent.LIVES, true, 0, 0));
    }
  }
  public static int ActiveGameId {
    get {
      return activeGameId;
    }
    set {
      activeGameId = value;
    }
  }

  /// <summary>
  /// Returns the time until lives are full, in the units of Utils.GetUnixTimestamp: the rest of the
  /// current refill interval plus one full interval for each other missing life, or 0 when lives
  /// are at or above the cap. For example, with a cap of 5, 3 lives, an interval of 1800 and 600
  /// elapsed since LastLifeTime, the result is 1200 + (5-3-1)*1800 = 3000.
  /// </summary>
  public static int GetTimeToFullLives() {
    if (GameManager.Instance.Lives < GetMAX_LIVES()) {
      int timeFromLastLife = Utils.GetUnixTimestamp() - GameManager.Instance.LastLifeTime;
      int timeLeft = GetLIVES_UPDATE_TIME() - timeFromLastLife;
      int missingLives = Mathf.Max(GetMAX_LIVES() - GameManager.Instance.Lives - 1, 0);
      return missingLives * GetLIVES_UPDATE_TIME() + timeLeft;
    }
    return 0;
  }
  
  /// <summary>
  /// A powerup is usable once the highest unlocked level reaches its unlockLevel. It is blocked
  /// while a tutorial keyed by that same unlockLevel exists and is unfinished. The exception is
  /// when levelId is that tutorial level itself.
  /// </summary>
  public static bool IsPowerupEnabled(int powerupId, int levelId) {
    Constants.PowerupItem p = GetPowerup(powerupId);
    bool enabled = p.unlockLevel <= GameManager.Instance.GetHighestUnlockedLevelId();
    int tutorialId = p.unlockLevel;
    LevelTutorialData tutorial = LevelTutorials.Instance.GetTutorial(tutorialId);
    if (tutorial != null && !GameManager.Instance.IsTutorialDone(tutorialId) && (levelId != tutorialId)) {
      enabled = false;
    }
    return enabled;
  }
  
  /// <summary>
  /// Uses the same unlock test as IsPowerupEnabled, but the blocking tutorial is looked up by the
  /// item's tutorialId. The exempt level is still unlockLevel.
  /// </summary>
  public static bool IsBoosterEnabled(int powerupId, int levelId) {
    Constants.PowerupItem p = GetPowerup(powerupId);
    bool enabled = p.unlockLevel <= GameManager.Instance.GetHighestUnlockedLevelId();
    int tutorialId = p.tutorialId;
    LevelTutorialData tutorial = LevelTutorials.Instance.GetTutorial(tutorialId);
    if (tutorial != null && !GameManager.Instance.IsTutorialDone(tutorialId) && (levelId != p.unlockLevel)) {
      enabled = false;
    }
    return enabled;
  }
  
  /// <summary>
  /// Returns the level that follows levelId in list order, or null when levelId is the last level
  /// or is not found.
  /// </summary>
  public static Constants.Level GetNextLevel(int levelId) {
    bool foundIt = false;
    foreach (Constants.Level l in Constants.getLEVELSList()) {
      if (foundIt) {
        return l;
      }
      if (l.id == levelId) {
        foundIt = true;
      }
    }
    return null;
  }
  
  /// <summary>
  /// Drops stored updates whose level no longer exists or whose version is not newer than the
  /// built-in one, then assigns the pruned list back to MobilePrefs.
  /// </summary>
  public static void CheckUpdatedLevels() {
    List<Constants.LevelUpdate> updatedLevels = MobilePrefs.Instance.UpdatedLevels;
    for (int i = 0; i < updatedLevels.Count; i++) {
      Constants.LevelUpdate l = updatedLevels[i];
      if (!Constants.getLEVELS().ContainsKey(l.id) || Constants.getLEVELS()[l.id].version >= l.version ) {
        // The i-- keeps the index on the element that shifted into the removed slot.
        updatedLevels.RemoveAt(i--);
      }
    }
    MobilePrefs.Instance.UpdatedLevels = updatedLevels;
  }
  
  /// <summary>
  /// newLevel replaces every stored entry with the same id, including one of equal version. If any
  /// such entry has a higher version, the method returns before anything is assigned back to
  /// MobilePrefs.
  /// </summary>
  public static void AddUpdatedLevel(Constants.LevelUpdate newLevel) {
    List<Constants.LevelUpdate> updatedLevels = MobilePrefs.Instance.UpdatedLevels;
    for (int i = 0; i < updatedLevels.Count; i++) {
      Constants.LevelUpdate l = updatedLevels[i];
      if (l.id == newLevel.id) {
        if (l.version > newLevel.version) {
          return;
        }
        updatedLevels.RemoveAt(i--);
      }
    }
    updatedLevels.Add(newLevel);
    MobilePrefs.Instance.UpdatedLevels = updatedLevels;
  }
  
  /// <summary>
  /// Returns null for an unknown id. Otherwise it returns the built-in level, or, when
  /// UpdatedLevels holds a newer version, the result of Duplicate() with the newest update's moves,
  /// star scores, version and difficulty values set on it.
  /// </summary>
  public static Constants.Level GetLevel(int levelId) {
    if (!Constants.getLEVELS().ContainsKey(levelId)) {
      return null;
    }
    Constants.LevelUpdate updateData = null;
    int version = Constants.getLEVELS()[levelId].version;
    foreach (Constants.LevelUpdate l in MobilePrefs.Instance.UpdatedLevels) {
      // Raising version as the loop goes means the highest-versioned update wins, whatever its
      // position in the list.
      if (l.id == levelId && l.version > version) {
        updateData = l;
        version = l.version;
      }
    }
    if (updateData != null) {
      Constants.Level dup = Constants.getLEVELS()[levelId].Duplicate();
      dup.movesA = updateData.movesA;
      dup.movesB = updateData.movesB;
      dup.star1ScoreA = updateData.star1ScoreA;
      dup.star1ScoreB = updateData.star1ScoreB;
      dup.star2ScoreA = updateData.star2ScoreA;
      dup.star2ScoreB = updateData.star2ScoreB;
      dup.star3ScoreA = updateData.star3ScoreA;
      dup.star3ScoreB = updateData.star3ScoreB;
      dup.version = updateData.version;
      dup.difficultyA = updateData.difficultyA;
      dup.difficultyParamA = updateData.difficultyParamA;
      dup.difficultyB = updateData.difficultyB;
      dup.difficultyParamB = updateData.difficultyParamB;
      return dup;
    }
    return Constants.getLEVELS()[levelId];
  }
  
  public static Constants.Level GetHighestLevel() {
    // Returns the last element in list order, so it needs at least one level.
    return Constants.getLEVELSList()[Constants.getLEVELSList().Count - 1];
  }
  
  public static List<Constants.Level> GetLevelsList() {
    List<Constants.Level> levels = new List<Constants.Level>();
    foreach (Constants.Level l in Constants.getLEVELSList()) {
      // Goes through GetLevel so that each entry carries any stored update.
      levels.Add(GetLevel(l.id));
    }
    return levels;
  }

  public static List<int> GetAllMatchableIds(Constants.Level level) {
    // Returns a fresh list, so callers can change it without touching level.matchables.
    return new List<int>(level.matchables);
  }
  
  public static int GetRandomMatchableId(Constants.Level level) {
    List<int> ids = GetAllMatchableIds(level);
    return Utils.GetRandomItem(ids);
  }
  
  public static string GetLevelName(int levelId) {
    Constants.Level l = GameUtils.GetLevel(levelId);
    if (l == null) {
      // Ids below FIRST_LEVEL get an empty name. Other unknown ids are read as area*100+index with
      // 20 levels per area, so 203 gives (2-1)*20+3 = 23.
      if (levelId < Constants.FIRST_LEVEL) {
        return string.Empty;
      }
      int area = levelId / 100;
      int levelInArea = levelId % 100;
      return Sprintf.s(T._("Level %d"), (area - 1) * 20 + levelInArea);
    }
    return Sprintf.s(T._("Level %s"), l.name);
  }
  
  /// <summary>
  /// Registered users are split by user id parity, even giving 0 and odd giving 1. Unregistered
  /// users are split by device hash, so the variant can change once a user registers.
  /// </summary>
  public static int GetVariant() {
    long userId = GameManager.Instance.UserId;
    if (!MobilePrefs.Instance.IsUserRegistered) {
      return GetVariantDevice();
    }
    return userId % 2 == 0 ? 0 : 1;
  }
  
  public static string GetVariantText() {
    return GetVariant() == 0 ? "A" : "B";
  }
  
  public static int GetVariantDevice() {
    long hash = 0;
    try {
      // Any exception while reading the first four hash entries leaves hash at 0, which selects
      // variant 0.
      hash = Mathf.Abs(MobilePrefs.Instance.DeviceHash[0] + MobilePrefs.Instance.DeviceHash[1] + MobilePrefs.Instance.DeviceHash[2] + MobilePrefs.Instance.DeviceHash[3]);
    } catch {}
    return hash % 2 == 0 ? 0 : 1;
  }
  
  /// <summary>
  /// This getter and the ones below it pick the A or B field of the level through GetVariant, which
  /// is recomputed on every call.
  /// </summary>
  public static int GetLevelMoves(Constants.Level level) {
    return GetVariant() == 0 ? level.movesA : level.movesB;
  }
  
  public static int GetLevelStar1Score(Constants.Level level) {
    return GetVariant() == 0 ? level.star1ScoreA : level.star1ScoreB;
  }
  
  public static int GetLevelStar2Score(Constants.Level level) {
    return GetVariant() == 0 ? level.star2ScoreA : level.star2ScoreB;
  }
  
  public static int GetLevelStar3Score(Constants.Level level) {
    return GetVariant() == 0 ? level.star3ScoreA : level.star3ScoreB;
  }

  public static int GetLevelDifficulty(Constants.Level level) {
    return GetVariant() == 0 ? level.difficultyA : level.difficultyB;
  }
  
  public static int GetLevelDifficultyParam(Constants.Level level) {
    return GetVariant() == 0 ? level.difficultyParamA : level.difficultyParamB;
  }
  
  public static Constants.PowerupItem GetPowerup(int powerupId) {
    if (!Constants.getPOWERUPS().ContainsKey(powerupId)) {
      return null;
    }
    return Constants.getPOWERUPS()[powerupId];
  }
  
  public static Constants.Section GetSection(int sectionId) {
    if (!Constants.getSECTIONS().ContainsKey(sectionId)) {
      return null;
    }
    return Constants.getSECTIONS()[sectionId];
  }

  public static Constants.IapItem GetIAP(int id) {
    if (!Constants.getIAP_ITEMS().ContainsKey(id)) {
      return null;
    }
    return Constants.getIAP_ITEMS()[id];
  }
  
  /// <summary>
  /// Returns the store's price string from the Amazon or Google manager, chosen by build, with both
  /// looked up by googleName. When the store returns null, it falls back to costUsd with two
  /// decimals, so 0.99 becomes $0.99. An unknown id gives an empty string.
  /// </summary>
  public static string GetIAPCost(int id) {
    Constants.IapItem iap = GetIAP(id);
    if (iap == null) {
      return string.Empty;
    }
    string price = null;
    if (BuildInfo.ANDROID_VERSION == Constants.ANDROID_VERSION_AMAZON) {
      price = AmazonIAPMgr.Instance.GetPrice(iap.googleName);
    }
    else {
      price = GoogleIAPMgr.Instance.GetPrice(iap.googleName);
    }
    if (price == null) {
      price = Sprintf.s("$%.2f", iap.costUsd);
    }
    return price;
  }
  
  /// <summary>
  /// Maps the placeable cross and triple rocket ids onto their base powerup ids, so each pair
  /// shares one PowerupBig sprite name.
  /// </summary>
  public static string GetBigPowerup(int powerupId) {
    if (powerupId == Constants.POWERUP_CROSS_PLACE) {
      powerupId = Constants.POWERUP_CROSS;
    }
    else if (powerupId == Constants.POWERUP_TRIPLE_ROCKET_PLACE) {
      powerupId = Constants.POWERUP_TRIPLE_ROCKET;
    }
    return "PowerupBig" + powerupId;
  }
  
  /// <summary>
  /// Ids not listed here return an empty string; GetPowerupDetails follows the same rule.
  /// </summary>
  public static string GetPowerupName(int powerupId) {
    if (powerupId == Constants.POWERUP_BOMB) {
      return T._("Mine");
    }
    if (powerupId == Constants.POWERUP_CROSS) {
      return T._("Cross Rockets");
    }
    if (powerupId == Constants.POWERUP_POTION_BOOSTER) {
      return T._("Magic Potion");
    }
    if (powerupId == Constants.POWERUP_FISHHOOKS) {
      return T._("Hooks");
    }
    if (powerupId == Constants.POWERUP_TRIDENT) {
      return T._("Trident");
    }
    if (powerupId == Constants.POWERUP_TURNS3_BOOSTER) {
      return T._("+3 Moves");
    }
    if (powerupId == Constants.POWERUP_TRIPLE_ROCKET) {
      return T._("Triple Rocket");
    }
    if (powerupId == Constants.POWERUP_ROCKET_COMBO_BOOSTER) {
      return T._("Rocket Combo");
    }
    if (powerupId == Constants.POWERUP_TURNS5) {
      return T._("+5 Moves");
    }
    return string.Empty;
  }
  
  public static string GetPowerupDetails(int powerupId) {
    if (powerupId == Constants.POWERUP_BOMB) {
      return T._("Use a Mine to blow up everything nearby!");
    }
    if (powerupId == Constants.POWERUP_CROSS) {
      return T._("Use a powerful Cross Rocket to destroy a column and a row!");
    }
    if (powerupId == Constants.POWERUP_POTION_BOOSTER) {
      return T._("Clone the selected fishie all around!");
    }
    if (powerupId == Constants.POWERUP_FISHHOOKS) {
      return T._("Catch all Fishies of one type!");
    }
    if (powerupId == Constants.POWERUP_TRIDENT) {
      return T._("Trident clears a tile of your choice!");
    }
    if (powerupId == Constants.POWERUP_TURNS3_BOOSTER) {
      return T._("Get 3 extra moves to play!");
    }
    if (powerupId == Constants.POWERUP_TRIPLE_ROCKET) {
      return T._("Triple Rocket destroys everything in 3 columns!");
    }
    if (powerupId == Constants.POWERUP_ROCKET_COMBO_BOOSTER) {
      return T._("Start with Triple Rocket and Cross Rocket!");
    }
    if (powerupId == Constants.POWERUP_TURNS5) {
      return T._("Get 5 extra moves to play!");
    }
    return string.Empty; 
  }
  
  /// <summary>
  /// Ids 1 to 5 have their own names; any other id, including 0 or a negative one, yields
  /// Clownfish.
  /// </summary>
  public static string GetMatchableNameById(int matchableId) {
    if (matchableId == 1) {
      return T._("Starfish");
    }
    if (matchableId == 2) {
      return T._("Octopus");
    }
    if (matchableId == 3) {
      return T._("Jellyfish");
    }
    if (matchableId == 4) {
      return T._("Clam");
    }
    if (matchableId == 5) {
      return T._("Cuttlefish");
    }
    return T._("Clownfish");
  }
  
  /// <summary>
  /// Gives a continuous star rating: it rises linearly from 0 to 1 up to the first threshold, then
  /// 1 to 2 and 2 to 3 between the next thresholds, and is capped at 3. With thresholds 1000, 2000
  /// and 3000, a score of 1500 gives 1 + 500/1000 = 1.5. The float numerator keeps each division
  /// fractional.
  /// </summary>
  public static float GetLevelStars(Constants.Level level, int score) {
    float stars = 0f;
    if (score <= GetLevelStar1Score(level)) {
      stars = (float)score / (float)GetLevelStar1Score(level);
    }
    else if (score <= GetLevelStar2Score(level)) {
      stars = 1f + ((float)score - (float)GetLevelStar1Score(level)) / (GetLevelStar2Score(level) - GetLevelStar1Score(level));
    }
    else if (score <= GetLevelStar3Score(level)) {
      stars = 2f + ((float)score - (float)GetLevelStar2Score(level)) / (GetLevelStar3Score(level) - GetLevelStar2Score(level));
    }
    else {
      stars = 3f;
    }
    return stars;
  }
  
  /// <summary>
  /// Returns the id of the first translation, in table order, whose codeAndroid is a prefix of the
  /// lowercased device language, so table order decides when several codes match. Falls back to
  /// English when none match.
  /// </summary>
  public static int GetLanguage() {
    string lang = AndroidUtils.GetLanguage();
    foreach (Constants.ExportTranslation trans in Constants.getTRANSLATIONSList()) {
      if (lang.ToLower().StartsWith(trans.codeAndroid)) {
        return trans.id;
      }
    }
    return Constants.LANGUAGE_ENGLISH;
  }
  
  public static int GetMAX_LIVES() {
    return Constants.MAX_LIVES;
  }
  
  public static int GetLIVES_UPDATE_TIME() {
    return Constants.LIVES_UPDATE_TIME;
  }
  
  public static string GetPlatform() {
    if (BuildInfo.ANDROID_VERSION == Constants.ANDROID_VERSION_AMAZON) {
      return Constants.PLATFORM_AMAZON;
    }
    return Constants.PLATFORM_GOOGLE;
  }
  
  /// <summary>
  /// Cycles through four fixed matchable ids by level id. For example, level 7 gives index 7 % 4 =
  /// 3, which is id 6.
  /// </summary>
  public static int GetMapRescueMatchableByLevel(int levelId) {
    List<int> matchables = new List<int>() { 2, 3, 5, 6 };
    return matchables[levelId % matchables.Count];
  }
  
  /// <summary>
  /// Builds a placeholder friend whose name is picked at random from a pair for each USER_RANDOM
  /// constant, so repeated calls may differ. Other ids get an empty name.
  /// </summary>
  public static FriendData GetFakeFriend(int friendId) {
    FriendData friend = new FriendData();
    string name = string.Empty;
    if (friendId == Constants.USER_RANDOM1) {
      List<string> names = new List<string>() { "Michael", "Jason" };
      name = Utils.GetRandomItem(names);
    }
    else if (friendId == Constants.USER_RANDOM2) {
      List<string> names = new List<string>() { "Amy", "Lisa" };
      name = Utils.GetRandomItem(names);
    }
    else if (friendId == Constants.USER_RANDOM3) {
      List<string> names = new List<string>() { "Jennifer", "Kimberly" };
      name = Utils.GetRandomItem(names);
    }
    friend.userId = friendId;
    friend.firstName = friend.fullName = name;
    return friend;
  }
}
