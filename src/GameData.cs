/*
 * Defines the player's saved record and its parts as plain data classes that are written to JSON
 * and read back from it. Each class except the two wheel classes writes itself with a hand-built
 * string in JSerializable.Serialize and reads itself in a static Deserialize. Every Deserialize
 * takes the parsed object tree, starts from a fresh instance and overwrites one field per key, so
 * it always returns an object. GameData.Deserialize hands each nested value to the matching part's
 * Deserialize. The daily challenge also changes its own progress at runtime and reports each
 * change to the connection, game and event managers. Through its property setters, the stats
 * object reports achievement progress.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
/// <summary>
/// One level's saved result, stored in the levels list of GameData. It carries the level id with
/// the stars, score and try count recorded for it.
/// </summary>
public class LevelData : JSerializable
{
    public int id;
    public int stars;
    public int score;
    public int tries;
    public LevelData()
    {
    }
    public LevelData(int id, int stars, int score, int tries) {
        this.id = id;
        this.stars = stars;
        this.score = score;
        this.tries = tries;
    }
    /// <summary>
    /// Reachable only through a JSerializable reference, because the interface is implemented
    /// explicitly. The key names and order must match what Deserialize reads, or a save written
    /// here loads back as zeros.
    /// </summary>
    string JSerializable.Serialize() {
        return "{\"id\":" + Json.Serialize(this.id) + ",\"stars\":" + Json.Serialize(this.stars) + ",\"score\":" + Json.Serialize(this.score) + ",\"tries\":" + Json.Serialize(this.tries) + "}";
    }

    /// <summary>
    /// Overwrites all four fields in place, so anyone holding a reference to this instance sees the
    /// new values. A null argument throws on the first read of data.id.
    /// </summary>
    public void CopyFrom(LevelData data) {

        this.id = data.id;
        this.stars = data.stars;
        this.score = data.score;
        this.tries = data.tries;
    }
    /// <summary>
    /// Every field is an int, so this member-wise copy is already a full copy and shares nothing
    /// with the source.
    /// </summary>
    public LevelData Copy() {
        return new LevelData { id = this.id, stars = this.stars, score = this.score, tries = this.tries };
    }

    /// <summary>
    /// Starts from an all-zero instance and passes each current field as the fallback argument of
    /// SafeInt. A key that cannot be read therefore leaves that field at zero.
    /// </summary>
    static public LevelData Deserialize(object val) {
        LevelData obj = new LevelData();
        try
        {
            // A value that is not a Dictionary<string, object> throws at this cast. The catch logs
            // it through Utils.DebugException, and the method still returns the zeroed object.
            Dictionary<string, object> Dict = (Dictionary<string, object>)val;
            obj.id = Json.Deserializer.SafeInt(Dict, "id", obj.id);
            obj.stars = Json.Deserializer.SafeInt(Dict, "stars", obj.stars);
            obj.score = Json.Deserializer.SafeInt(Dict, "score", obj.score);
            obj.tries = Json.Deserializer.SafeInt(Dict, "tries", obj.tries);
        }
        catch (Exception e)
        { Utils.DebugException(e); }

        // Returned whether or not parsing threw. Fields read before an exception keep their parsed
        // values, and later fields stay zero.
        return obj;
    }
}



/// <summary>
/// A count of one powerup kind, keyed by id, stored in the powerups list of GameData.
/// </summary>
public class PowerupData : JSerializable
{
    public int id;
    public int amount;

    public PowerupData()
    {
    }

    public PowerupData(int id, int amount) {
        this.id = id;
        this.amount = amount;
    }
    string JSerializable.Serialize() {
        return "{\"id\":" + Json.Serialize(this.id) + ",\"amount\":" + Json.Serialize(this.amount) + "}";
    }

    /// <summary>
    /// Overwrites both fields in place, so references to this instance stay valid.
    /// </summary>
    public void CopyFrom(PowerupData data) {

        this.id = data.id;
        this.amount = data.amount;
    }
    public PowerupData Copy() {
        return new PowerupData { id = this.id, amount = this.amount };
    }

    /// <summary>
    /// Follows the LevelData pattern: cast, then SafeInt with the zero-initialised field as
    /// fallback, and always return the object.
    /// </summary>
    static public PowerupData Deserialize(object val) {
        PowerupData obj = new PowerupData();
        try
        {
            Dictionary<string, object> Dict = (Dictionary<string, object>)val;
            obj.id = Json.Deserializer.SafeInt(Dict, "id", obj.id);
            obj.amount = Json.Deserializer.SafeInt(Dict, "amount", obj.amount);
        }
        catch (Exception e)
        { Utils.DebugException(e); }

        return obj;
    }
}



/// <summary>
/// The player's audio and notification choices, saved under the settings key of GameData.
/// </summary>
public class GameDataSettings : JSerializable
{

    /// <summary>
    /// Both audio flags, both volume values and notifications start on, and the two values start at
    /// 100. Deserialize passes these initial values as fallbacks, so they also apply to keys absent
    /// from a loaded save.
    /// </summary>
    public bool sounds = true;
    public int soundsValue = 100;

    public bool music = true;
    public int musicValue = 100;

    public bool notifications = true;

    public GameDataSettings()
    {
    }

    string JSerializable.Serialize() {
        return 
            "{\"sounds\":" + Json.Serialize(this.sounds)
            + ",\"soundsValue\":" + Json.Serialize(this.soundsValue)
            + ",\"music\":" + Json.Serialize(this.music)
            + ",\"musicValue\":" + Json.Serialize(this.musicValue)
            + ",\"notifications\":" + Json.Serialize(this.notifications)
            + "}";
    }

    /// <summary>
    /// Copies all five fields in place. IsEqual and Copy list the same five, so a new setting has
    /// to be added in all of them.
    /// </summary>
    public void CopyFrom(GameDataSettings data) {

        this.sounds = data.sounds;
        this.soundsValue = data.soundsValue;

        this.music = data.music;
        this.musicValue = data.musicValue;

        this.notifications = data.notifications;
    }
    public GameDataSettings Copy() {
        return new GameDataSettings { 
            sounds = this.sounds, soundsValue = this.soundsValue,
            music = this.music, musicValue = this.musicValue,
            notifications = this.notifications
        };
    }

    /// <summary>
    /// True only when all five fields match, so a change to any single one, for example musicValue
    /// going from 100 to 80, makes it return false.
    /// </summary>
    public bool IsEqual(GameDataSettings data)
    {
        if (this.sounds != data.sounds || this.soundsValue != data.soundsValue ||
            this.music != data.music || this.musicValue != data.musicValue ||
            this.notifications != data.notifications)
            return false;

        return true;
    }

    /// <summary>
    /// Uses SafeBool for the flags and SafeInt for the values, each falling back to the constructor
    /// defaults above.
    /// </summary>
    static public GameDataSettings Deserialize(object val) {
        GameDataSettings obj = new GameDataSettings();
        try
        {
            Dictionary<string, object> Dict = (Dictionary<string, object>)val;
            obj.sounds = Json.Deserializer.SafeBool(Dict, "sounds", obj.sounds);
            obj.soundsValue = Json.Deserializer.SafeInt(Dict, "soundsValue", obj.soundsValue);
            obj.music = Json.Deserializer.SafeBool(Dict, "music", obj.music);
            obj.musicValue = Json.Deserializer.SafeInt(Dict, "musicValue", obj.musicValue);
            obj.notifications = Json.Deserializer.SafeBool(Dict, "notifications", obj.notifications);

        }
        catch (Exception e)
        { Utils.DebugException(e); }

        return obj;
    }
}  


/// <summary>
/// One entry of the wheel, described only by a type and a parameter. Only a Deserialize is
/// provided, so entries are read but never written here.
/// </summary>
public class DataWheelItem
{
    public int type;
    public int param;
    public DataWheelItem()
    {
    }
     
    /// <summary>
    /// Same cast-and-fallback pattern as the other parts. Both fields are zero when their keys are
    /// absent or the cast throws.
    /// </summary>
    static public DataWheelItem Deserialize(object val) {
        DataWheelItem obj = new DataWheelItem();
        try
        {
            Dictionary<string, object> Dict = (Dictionary<string, object>)val;
            obj.type = Json.Deserializer.SafeInt(Dict, "type", obj.type);
            obj.param = Json.Deserializer.SafeInt(Dict, "param", obj.param);
        }
        catch (Exception e)
        { Utils.DebugException(e); }
        return obj;
    }
}
 

    /// <summary>
    /// Wheel state as loaded, with its entries, a reward, an end-of-game reward and a validity
    /// time. It has no Serialize, and GameData does not hold one, so it is not part of the saved
    /// record written in this file.
    /// </summary>
    public class GameDataWheel
    {
        public int validTo;
        public List<DataWheelItem> items = new List<DataWheelItem>();
        public int rewardType;
        public int rewardParam;

        public int endGameRewardType;
        public int endGameRewardParam;
        /// <summary>
        /// Starts true, so a wheel loaded without an isDone key counts as done.
        /// </summary>
        public bool isDone = true;
        public GameDataWheel()
        {
        }
        static public GameDataWheel Deserialize(object val) {
            GameDataWheel obj = new GameDataWheel();
            try
            {
                Dictionary<string, object> Dict = (Dictionary<string, object>)val;


                obj.isDone = Json.Deserializer.SafeBool(Dict, "isDone", obj.isDone);
                obj.validTo = Json.Deserializer.SafeInt(Dict, "validTo", obj.validTo);
                // Each element of the items array goes through DataWheelItem.Deserialize and is
                // appended to the list in array order. If the value under items is not a
                // List<object>, the as-cast gives null and the foreach throws. The catch then
                // leaves rewardType and the fields after it at their defaults, while isDone and
                // validTo keep what was read.
                if (Dict.ContainsKey("items"))
                {
                    foreach (object objDict in (Dict["items"] as List<object>))
                        obj.items.Add(DataWheelItem.Deserialize(objDict));
                }

                obj.rewardType = Json.Deserializer.SafeInt(Dict, "rewardType", obj.rewardType);
                obj.rewardParam = Json.Deserializer.SafeInt(Dict, "rewardParam", obj.rewardParam);
                obj.endGameRewardType = Json.Deserializer.SafeInt(Dict, "endGameRewardType", obj.endGameRewardType);
                obj.endGameRewardParam = Json.Deserializer.SafeInt(Dict, "endGameRewardParam", obj.endGameRewardParam);
            }
            catch (Exception e)
            { Utils.DebugException(e); }
            return obj;
        }
    }


    /// <summary>
    /// One goal of the daily challenge. type selects which game event advances it, paramType
    /// narrows typed goals such as a fish kind, paramProgress is the target and progress is the
    /// running count.
    /// </summary>
    public class DailyChallengeItem : JSerializable
    {
        public int type;
        public int paramType;
        public int paramProgress;

        public int progress;

        public DailyChallengeItem()
        {
        }

        string JSerializable.Serialize()
        {
            return
                "{\"type\":" + Json.Serialize(this.type)
                + ",\"paramType\":" + Json.Serialize(this.paramType)
                + ",\"paramProgress\":" + Json.Serialize(this.paramProgress)
                + ",\"progress\":" + Json.Serialize(this.progress)                
                + "}";
        }

        /// <summary>
        /// Copies all four ints in place. Copy relies on this, so a new field only needs adding
        /// here to reach both.
        /// </summary>
        public void CopyFrom(DailyChallengeItem data)
        {
            this.type = data.type;
            this.paramType = data.paramType;
            this.paramProgress = data.paramProgress;

            this.progress = data.progress;
        }
        /// <summary>
        /// Builds the copy through CopyFrom, so the two methods cannot drift apart.
        /// </summary>
        public DailyChallengeItem Copy()
        {
            DailyChallengeItem copy = new DailyChallengeItem();
            copy.CopyFrom(this);
            return copy;
        }

        /// <summary>
        /// Always returns a new item, with fields at zero for missing keys or a failed cast. The
        /// challenge's item slots therefore hold an object after loading.
        /// </summary>
        static public DailyChallengeItem Deserialize(object val)
        {

            DailyChallengeItem obj = new DailyChallengeItem();
            try
            {

                Dictionary<string, object> Dict = (Dictionary<string, object>)val;
                
                obj.type = Json.Deserializer.SafeInt(Dict, "type", obj.type);
                obj.paramType = Json.Deserializer.SafeInt(Dict, "paramType", obj.paramType);
                obj.paramProgress = Json.Deserializer.SafeInt(Dict, "paramProgress", obj.paramProgress);

                obj.progress = Json.Deserializer.SafeInt(Dict, "progress", obj.progress);
 
            }
            catch (Exception e)
            { Utils.DebugException(e); }
            return obj;
        }
    }

    /// <summary>
    /// The three-goal daily challenge saved under the challenge key of GameData. Game code calls
    /// the event methods below, and each one adds progress to whichever goals match and then
    /// broadcasts the new totals.
    /// </summary>
    public class GameDataDailyChallenge : JSerializable
    {
        public int validTo;
        public bool isRunning = true;
        public bool isDone = true;
        /// <summary>
        /// All three slots start as zeroed items, so the event methods and IsComplete can read them
        /// without null checks on a fresh object.
        /// </summary>
        public DailyChallengeItem item1 = new DailyChallengeItem();
        public DailyChallengeItem item2 = new DailyChallengeItem();
        public DailyChallengeItem item3 = new DailyChallengeItem();

        public int rewardType;
        public int rewardParam;

        public GameDataDailyChallenge()
        {
        }

        string JSerializable.Serialize()
        {
            return
                "{\"validTo\":" + Json.Serialize(this.validTo)
                + ",\"isRunning\":" + Json.Serialize(this.isRunning)
                + ",\"isDone\":" + Json.Serialize(this.isDone)
                + ",\"item1\":" + Json.Serialize(this.item1)
                + ",\"item2\":" + Json.Serialize(this.item2)
                + ",\"item3\":" + Json.Serialize(this.item3)
                + ",\"rewardType\":" + Json.Serialize(this.rewardType)
                + ",\"rewardParam\":" + Json.Serialize(this.rewardParam)
                + "}";
        }

        /// <summary>
        /// Advances flashy-fish goals by the amount used rather than by one, so FlashyUsed(4) on a
        /// goal at progress 2 leaves it at 6.
        /// </summary>
        public void FlashyUsed(int amount)
        {
            this.addProgressByType(Constants.DAILY_CHALLENGE_FLASHY_FISHIES, amount);
        }

        /// <summary>
        /// The fish type is passed as the param to match, not as an amount, so each call adds
        /// exactly one. It counts only for a collect-fish goal whose paramType equals that type.
        /// </summary>
        public void FishyCollected(int type)
        {
            this.addProgressByTypeAndParam(Constants.DAILY_CHALLENGE_COLLECT_FISH_TYPE, type);
        }

        /// <summary>
        /// Each parameterless event method adds the default amount of 1 to goals of its type.
        /// </summary>
        public void PowerupUsed()
        {
            this.addProgressByType(Constants.DAILY_CHALLENGE_USE_POWERUP);
        }

        public void BoosterUsed()
        {
            this.addProgressByType(Constants.DAILY_CHALLENGE_USE_BOOSTER);
        }

        public void FriendLifeSent()
        {
            this.addProgressByType(Constants.DAILY_CHALLENGE_SEND_LIVES_FRIENDS);
        }

        public void FacebookConnected()
        {
            this.addProgressByType(Constants.DAILY_CHALLENGE_CONNECT_FACEBOOK);
        }

        public void NewLevelBeaten()
        {
            this.addProgressByType(Constants.DAILY_CHALLENGE_BEAT_LEVELS);
        }

        /// <summary>
        /// Adds the whole amount at once. A goal with paramProgress 10 and progress 9 reaches 12
        /// after StarsEarned(3).
        /// </summary>
        public void StarsEarned(int amount)
        {
            this.addProgressByType(Constants.DAILY_CHALLENGE_EARN_STARS, amount);
        }

        /// <summary>
        /// Adds the score amount to score goals. progress is an int and is not clamped at the
        /// target.
        /// </summary>
        public void ScoreEarned(int amount)
        {
            this.addProgressByType(Constants.DAILY_CHALLENGE_GET_SCORE, amount);
        }

        public void LifeLost()
        {
            this.addProgressByType(Constants.DAILY_CHALLENGE_LOSE_LIVES);
        }

        public void FriendsInvited(int amount)
        {
            this.addProgressByType(Constants.DAILY_CHALLENGE_INVITE_FRIENDS, amount);
        }

        /// <summary>
        /// The three checks are separate ifs rather than else-ifs, so two or three goals of the
        /// same type each receive the amount. updateData then runs once per matching goal, which
        /// means up to three broadcasts per event. Progress is not capped at paramProgress.
        /// </summary>
        protected void addProgressByType(int type, int amount = 1)
        {
            if (item1.type == type)
            {
                item1.progress += amount;
                updateData();
            }

            if (item2.type == type)
            {
                item2.progress += amount;
                updateData();
            }

            if (item3.type == type)
            {
                item3.progress += amount;
                updateData();
            }
        }

        /// <summary>
        /// Matches on both the goal type and its paramType. A collect-fish goal for one fish type
        /// ignores the others, and a match still triggers one updateData per goal.
        /// </summary>
        protected void addProgressByTypeAndParam(int type, int param, int amount = 1)
        {
            if (item1.type == type && item1.paramType == param)
            {
                item1.progress += amount;
                updateData();
            }

            if (item2.type == type && item2.paramType == param)
            {
                item2.progress += amount;
                updateData();
            }

            if (item3.type == type && item3.paramType == param)
            {
                item3.progress += amount;
                updateData();
            }
        }

        /// <summary>
        /// Queues a server action carrying all three progress values, even though only one may have
        /// changed. It then refreshes the game manager's copy and queues a challenge value-update
        /// event, in that order, so listeners run after the other two steps have been called.
        /// </summary>
        protected void updateData()
        {
            ActionData action = new ActionData();
            action.action = Constants.ACTION_UPDATE_DAILY_CHALLENGE;
            action.intParam1 = item1.progress;
            action.intParam2 = item2.progress;
            action.intParam3 = item3.progress;
            ConnectionManager.Instance.QueueAction(action);

            GameManager.Instance.UpdateDailyChallenge();
            EventManager.Instance.QueueEvent(new ValueUpdateEvent(ValueUpdateEvent.CHALLENGE, true, 0, 0));
        }

        /// <summary>
        /// True only when every goal has reached its target. A goal with paramProgress 0 counts as
        /// reached from the start, and progress above the target still counts.
        /// </summary>
        public bool IsComplete()
        {
            if (item1.progress < item1.paramProgress)
                return false;
            if (item2.progress < item2.paramProgress)
                return false;
            if (item3.progress < item3.paramProgress)
                return false;

            return true;
        }

        /// <summary>
        /// Items are copied with Copy rather than assigned, so later progress on this instance
        /// never changes the source's items, and the reverse holds too.
        /// </summary>
        public void CopyFrom(GameDataDailyChallenge data)
        {
            this.isRunning = data.isRunning;
            this.isDone = data.isDone;
            this.validTo = data.validTo;
            this.item1 = data.item1.Copy();
            this.item2 = data.item2.Copy();
            this.item3 = data.item3.Copy();

            this.rewardType = data.rewardType;
            this.rewardParam = data.rewardParam;
        }
        /// <summary>
        /// Goes through CopyFrom, so the copy's three items are separate objects as well.
        /// </summary>
        public GameDataDailyChallenge Copy()
        {
            GameDataDailyChallenge copy = new GameDataDailyChallenge();
            copy.CopyFrom(this);
            return copy;
        }

        /// <summary>
        /// The flags fall back to true and the ints to zero, matching a new instance.
        /// </summary>
        static public GameDataDailyChallenge Deserialize(object val)
        {

            GameDataDailyChallenge obj = new GameDataDailyChallenge();
            try
            {

                Dictionary<string, object> Dict = (Dictionary<string, object>)val;

                obj.isRunning = Json.Deserializer.SafeBool(Dict, "isRunning", obj.isRunning);
                obj.isDone = Json.Deserializer.SafeBool(Dict, "isDone", obj.isDone);
                obj.validTo = Json.Deserializer.SafeInt(Dict, "validTo", obj.validTo);
                // Each slot is replaced by whatever DailyChallengeItem.Deserialize returns for the
                // value under its key. Since that method always returns an object, the slots stay
                // non-null even when the item data is bad.
                obj.item1 = DailyChallengeItem.Deserialize(Json.Deserializer.SafeObject(Dict, "item1"));
                obj.item2 = DailyChallengeItem.Deserialize(Json.Deserializer.SafeObject(Dict, "item2"));
                obj.item3 = DailyChallengeItem.Deserialize(Json.Deserializer.SafeObject(Dict, "item3"));
                obj.rewardType = Json.Deserializer.SafeInt(Dict, "rewardType", obj.rewardType);
                obj.rewardParam = Json.Deserializer.SafeInt(Dict, "rewardParam", obj.rewardParam);

            }
            catch (Exception e)
            { Utils.DebugException(e); }
            return obj;
        }
    }

/// <summary>
/// Lifetime counters saved under the stats key of GameData. The capitalised properties write the
/// field and report achievement progress, while CopyFrom, Copy and Deserialize write the fields
/// directly and report nothing.
/// </summary>
public class GameDataStats : JSerializable {
    public int sessions;
    public int levelsPlayed;
    public int levelsPlayedUnlock;
    public int coinsBought;
    public int powerupsUsed;
    public int flashyUsed;
    public int friendLivesSent;
    public int cCorals;
    public int cTurtles;
    public int cJokerfish;
    public int cNets;
    public int cSheepPigs;
    public int cCages;
    public int cAnemones;
    public int cIce;

    public int cFishbowls;


    public GameDataStats() {
    }

    /// <summary>
    /// Writes only the lower-case fields, so serializing never goes through the
    /// achievement-reporting properties.
    /// </summary>
    string JSerializable.Serialize() {
        return "{\"sessions\":" + Json.Serialize(this.sessions) + ",\"levelsPlayed\":" + Json.Serialize(this.levelsPlayed) + ",\"levelsPlayedUnlock\":" + Json.Serialize(this.levelsPlayedUnlock) + ",\"coinsBought\":" + Json.Serialize(this.coinsBought) + ",\"powerupsUsed\":" + Json.Serialize(this.powerupsUsed) + ",\"flashyUsed\":" + Json.Serialize(this.flashyUsed) + ",\"friendLivesSent\":" + Json.Serialize(this.friendLivesSent) + ",\"cCorals\":" + Json.Serialize(this.cCorals) + ",\"cTurtles\":" + Json.Serialize(this.cTurtles) + ",\"cJokerfish\":" + Json.Serialize(this.cJokerfish) + ",\"cNets\":" + Json.Serialize(this.cNets) + ",\"cSheepPigs\":" + Json.Serialize(this.cSheepPigs) + ",\"cCages\":" + Json.Serialize(this.cCages) + ",\"cAnemones\":" + Json.Serialize(this.cAnemones) + ",\"cIce\":" + Json.Serialize(this.cIce) + ",\"cFishbowls\":" + Json.Serialize(this.cFishbowls) +"}";
    }

    //setters getters
    public int PowerupsUsed
    {
        get { return powerupsUsed; }
        // Stores the value as given, even if it is lower than before, and then passes the same
        // total to each tier with that tier's target. Setting 7 reports 7 against 5, 25 and 100.
        set { 
            powerupsUsed = value;
            AchievementsMgr.Instance.SetAchievementProgress("powerups_5", value, 5);
            AchievementsMgr.Instance.SetAchievementProgress("powerups_25", value, 25);
            AchievementsMgr.Instance.SetAchievementProgress("powerups_100", value, 100);
        }
    }

    public int FlashyUsed 
    {
        get { return flashyUsed; }
        set { 
            // Reports the new total against the 10, 100 and 1000 tiers.
            flashyUsed = value;
            AchievementsMgr.Instance.SetAchievementProgress("flash_10", value, 10);
            AchievementsMgr.Instance.SetAchievementProgress("flash_100", value, 100);
            AchievementsMgr.Instance.SetAchievementProgress("flash_1000", value, 1000);

        }
    }

    public int FriendLivesSent 
    {
        get { return friendLivesSent; }
        set { 
            // This counter has a single tier, with a target of 10.
            friendLivesSent = value;
            AchievementsMgr.Instance.SetAchievementProgress("lives_10", value, 10);
        }
    
    }

    public int CCorals 
    {
        get { return cCorals; }
        set { 
            // Each collected-object counter follows the same pattern, one call per tier with the
            // same new total.
            cCorals = value;
            AchievementsMgr.Instance.SetAchievementProgress("corals_10", value, 10);
            AchievementsMgr.Instance.SetAchievementProgress("corals_100", value, 100);
            AchievementsMgr.Instance.SetAchievementProgress("corals_1000", value, 1000);
        }
    }

    public int CTurtles 
    {
        get { return cTurtles; }
        set {
            cTurtles = value;
            AchievementsMgr.Instance.SetAchievementProgress("turtles_5", value, 5);
            AchievementsMgr.Instance.SetAchievementProgress("turtles_50", value, 50);
            AchievementsMgr.Instance.SetAchievementProgress("turtles_250", value, 250);
        }
    }

    public int CJokerfish 
    {
        get { return cJokerfish; }
        set { 
            cJokerfish = value;
            AchievementsMgr.Instance.SetAchievementProgress("joker_5", value, 5);
            AchievementsMgr.Instance.SetAchievementProgress("joker_50", value, 50);
            AchievementsMgr.Instance.SetAchievementProgress("joker_250", value, 250);
        }
    }

    public int CNets 
    {
        get { return cNets; }
        set { 
            cNets = value;
            AchievementsMgr.Instance.SetAchievementProgress("nets_5", value, 5);
            AchievementsMgr.Instance.SetAchievementProgress("nets_50", value, 50);
            AchievementsMgr.Instance.SetAchievementProgress("nets_250", value, 250);
        }
    }

    public int CSheepPigs 
    {
        get { return cSheepPigs; }
        set { 
            // The top tier here is 500, not 250 as on the other five-based counters.
            cSheepPigs = value;
            AchievementsMgr.Instance.SetAchievementProgress("sheep_5", value, 5);
            AchievementsMgr.Instance.SetAchievementProgress("sheep_50", value, 50);
            AchievementsMgr.Instance.SetAchievementProgress("sheep_500", value, 500);
        }
    }

    public int CCages 
    {
        get { return cCages; }
        set { 
            cCages = value;
            AchievementsMgr.Instance.SetAchievementProgress("cages_5", value, 5);
            AchievementsMgr.Instance.SetAchievementProgress("cages_50", value, 50);
            AchievementsMgr.Instance.SetAchievementProgress("cages_250", value, 250);
        }
    }

    public int CAnemones 
    {
        get { return cAnemones; }
        set {
            cAnemones = value;
            AchievementsMgr.Instance.SetAchievementProgress("anemones_10", value, 10);
            AchievementsMgr.Instance.SetAchievementProgress("anemones_100", value, 100);
            AchievementsMgr.Instance.SetAchievementProgress("anemones_1000", value, 1000);
        }
    }

    public int CIce 
    {
        get { return cIce; }
        set {
            cIce = value;
            AchievementsMgr.Instance.SetAchievementProgress("ice_10", value, 10);
            AchievementsMgr.Instance.SetAchievementProgress("ice_100", value, 100);
            AchievementsMgr.Instance.SetAchievementProgress("ice_1000", value, 1000);
        }
    }

    public int CFishbowls {
        get { return cFishbowls; }
        set {
            // Sets the fishbowl count and reports it against the 10, 100 and 1000 tiers.
            cFishbowls = value;
            AchievementsMgr.Instance.SetAchievementProgress("fishbowl_10", value, 10);
            AchievementsMgr.Instance.SetAchievementProgress("fishbowl_100", value, 100);
            AchievementsMgr.Instance.SetAchievementProgress("fishbowl_1000", value, 1000);
        }
    }
    //END setters getters

    public void CopyFrom(GameDataStats data) {
        // Assigns the backing fields rather than the properties, so copying stats never reports
        // achievement progress. sessions, levelsPlayed, levelsPlayedUnlock and coinsBought have no
        // properties and are set only through their fields.
        this.sessions = data.sessions;
        this.levelsPlayed = data.levelsPlayed;
        this.levelsPlayedUnlock = data.levelsPlayedUnlock;

        this.coinsBought = data.coinsBought;
        this.powerupsUsed = data.powerupsUsed;
        this.flashyUsed = data.flashyUsed;
        this.friendLivesSent = data.friendLivesSent;

        this.cCorals = data.cCorals;
        this.cTurtles = data.cTurtles;
        this.cJokerfish = data.cJokerfish;
        this.cNets = data.cNets;
        this.cSheepPigs = data.cSheepPigs;
        this.cCages = data.cCages;
        this.cAnemones = data.cAnemones;
        this.cIce = data.cIce;
        this.cFishbowls = data.cFishbowls;
    }




    /// <summary>
    /// A member-wise copy of all sixteen ints, which shares nothing with the source.
    /// </summary>
    public GameDataStats Copy() {
        return new GameDataStats { 
            sessions = this.sessions,
            levelsPlayed = this.levelsPlayed,
            levelsPlayedUnlock = this.levelsPlayedUnlock,

            coinsBought = this.coinsBought,
            powerupsUsed = this.powerupsUsed,
            flashyUsed = this.flashyUsed,
            friendLivesSent = this.friendLivesSent,

            cCorals = this.cCorals,
            cTurtles = this.cTurtles,
            cJokerfish = this.cJokerfish,
            cNets = this.cNets,
            cSheepPigs = this.cSheepPigs,
            cCages = this.cCages,
            cAnemones = this.cAnemones,
            cIce = this.cIce,
            cFishbowls = this.cFishbowls
        
        };
    }

    /// <summary>
    /// Each counter falls back to zero when its key is absent. A failed cast leaves every counter
    /// at zero.
    /// </summary>
    static public GameDataStats Deserialize(object val) {

        GameDataStats obj = new GameDataStats();
        try
        {

            Dictionary<string, object> Dict = (Dictionary<string, object>)val;
            obj.sessions = Json.Deserializer.SafeInt(Dict, "sessions", obj.sessions);
            obj.levelsPlayed = Json.Deserializer.SafeInt(Dict, "levelsPlayed", obj.levelsPlayed);
            obj.levelsPlayedUnlock = Json.Deserializer.SafeInt(Dict, "levelsPlayedUnlock", obj.levelsPlayedUnlock);

            obj.coinsBought = Json.Deserializer.SafeInt(Dict, "coinsBought", obj.coinsBought);
            obj.powerupsUsed = Json.Deserializer.SafeInt(Dict, "powerupsUsed", obj.powerupsUsed);
            obj.flashyUsed = Json.Deserializer.SafeInt(Dict, "flashyUsed", obj.flashyUsed);
            obj.friendLivesSent = Json.Deserializer.SafeInt(Dict, "friendLivesSent", obj.friendLivesSent);

            obj.cCorals = Json.Deserializer.SafeInt(Dict, "cCorals", obj.cCorals);
            obj.cTurtles = Json.Deserializer.SafeInt(Dict, "cTurtles", obj.cTurtles);
            obj.cJokerfish = Json.Deserializer.SafeInt(Dict, "cJokerfish", obj.cJokerfish);
            obj.cNets = Json.Deserializer.SafeInt(Dict, "cNets", obj.cNets);
            obj.cSheepPigs = Json.Deserializer.SafeInt(Dict, "cSheepPigs", obj.cSheepPigs);
            obj.cCages = Json.Deserializer.SafeInt(Dict, "cCages", obj.cCages);
            obj.cAnemones = Json.Deserializer.SafeInt(Dict, "cAnemones", obj.cAnemones);
            obj.cIce = Json.Deserializer.SafeInt(Dict, "cIce", obj.cIce);
            obj.cFishbowls = Json.Deserializer.SafeInt(Dict, "cFishbowls", obj.cFishbowls);
        }
        catch (Exception e)
        { Utils.DebugException(e); }

        return obj;
    }
}


/// <summary>
/// The player's whole state: the record saved in MobilePrefs.GameDataString and exchanged with the
/// server at sync. GameManager holds one while the game runs.
/// </summary>
public class GameData : JSerializable
{
    /// <summary>
    /// Set only by Deserialize, and only when it was given a JSON object; never serialized.
    /// </summary>
    public bool isValid;
    /// <summary>
    /// Default() sets this to Constants.USER_NONE, and Deserialize keeps that value unless a userId
    /// key is read.
    /// </summary>
    public long userId;
    public string authHash = string.Empty;
    public int coins;
    public int lives;
    public int lastLifeTime;
    public int lastLifeTimeFb;
    public string email = string.Empty;
    public string fbuid = string.Empty;
    public string firstName = string.Empty;
    public string fullName = string.Empty;
    /// <summary>
    /// Negative means no starter-pack offer.
    /// </summary>
    public int starterPack = -1;
    /// <summary>
    /// Default() leaves these lists empty, and Deserialize appends loaded elements to them, so the
    /// result holds exactly what the save contained.
    /// </summary>
    public List<LevelData> levels = new List<LevelData>();
    public List<PowerupData> powerups = new List<PowerupData>();
    public List<int> tutorials = new List<int>();
    public List<int> unlockedSections = new List<int>();
    public List<int> mapRescueLevels = new List<int>();
    /// <summary>
    /// The reward of the next map rescue, as the server answered the last one; the first is the
    /// server's first too.
    /// </summary>
    public int mapRescueRewardType = Constants.REWARD_COINS;
    public int mapRescueRewardParam = 10;
    /// <summary>
    /// The three parts start as fresh defaults and are replaced on load only when their keys exist,
    /// so none of them is null after Default() or Deserialize.
    /// </summary>
    public GameDataSettings settings = new GameDataSettings();
    public GameDataStats stats = new GameDataStats();
    public GameDataDailyChallenge challenge = new GameDataDailyChallenge();

    string JSerializable.Serialize() {
        // The key names here must stay identical to the ones Deserialize reads.
        return "{\"userId\":" + Json.Serialize(this.userId)
            + ",\"authHash\":" + Json.Serialize(this.authHash)
            + ",\"coins\":" + Json.Serialize(this.coins)
            + ",\"lives\":" + Json.Serialize(this.lives)
            + ",\"lastLifeTime\":" + Json.Serialize(this.lastLifeTime)
            + ",\"lastLifeTimeFb\":" + Json.Serialize(this.lastLifeTimeFb)
            + ",\"email\":" + Json.Serialize(this.email)
            + ",\"fbuid\":" + Json.Serialize(this.fbuid)
            + ",\"firstName\":" + Json.Serialize(this.firstName)
            + ",\"fullName\":" + Json.Serialize(this.fullName)
            + ",\"starterPack\":" + Json.Serialize(this.starterPack)
            + ",\"levels\":" + Json.Serialize(this.levels)
            + ",\"powerups\":" + Json.Serialize(this.powerups)
            + ",\"tutorials\":" + Json.Serialize(this.tutorials)
            + ",\"unlockedSections\":" + Json.Serialize(this.unlockedSections)
            + ",\"mapRescueLevels\":" + Json.Serialize(this.mapRescueLevels)
            + ",\"mapRescueRewardType\":" + Json.Serialize(this.mapRescueRewardType)
            + ",\"mapRescueRewardParam\":" + Json.Serialize(this.mapRescueRewardParam)
            + ",\"settings\":" + Json.Serialize(this.settings)
            + ",\"stats\":" + Json.Serialize(this.stats)
            + ",\"challenge\":" + Json.Serialize(this.challenge)
            + "}";
    }

    /// <summary>
    /// A first install: full lives, 100 coins to start with, no progress.
    /// </summary>
    static public GameData Default() {
        GameData obj = new GameData();
        obj.userId = Constants.USER_NONE;
        obj.lives = Constants.MAX_LIVES;
        obj.coins = 100;
        return obj;
    }

    /// <summary>
    /// Always returns an object: missing keys keep the values of Default(), and input that is not a
    /// JSON object gives Default() with isValid false. The parts load through their own Deserialize,
    /// so stats go into the fields and report no achievements.
    /// </summary>
    static public GameData Deserialize(object val) {
        // Starts from Default() so that every absent key keeps a first-install value, not a zero.
        // A save holding only {"coins":5} loads with 5 coins, MAX_LIVES lives and USER_NONE as its
        // user.
        GameData obj = Default();
        // An as-cast, unlike the hard casts in the part classes, so any non-object input returns
        // before the try block and isValid stays false.
        Dictionary<string, object> Dict = val as Dictionary<string, object>;
        if (Dict == null)
            return obj;
        // Set before parsing begins, so an object whose later fields throw is still marked valid.
        // Fields read before the exception keep their loaded values, and the rest keep Default()
        // values.
        obj.isValid = true;
        try
        {
            obj.userId = Json.Deserializer.SafeLong(Dict, "userId", obj.userId);
            obj.authHash = Json.Deserializer.SafeString(Dict, "authHash", obj.authHash);
            obj.coins = Json.Deserializer.SafeInt(Dict, "coins", obj.coins);
            obj.lives = Json.Deserializer.SafeInt(Dict, "lives", obj.lives);
            obj.lastLifeTime = Json.Deserializer.SafeInt(Dict, "lastLifeTime", obj.lastLifeTime);
            obj.lastLifeTimeFb = Json.Deserializer.SafeInt(Dict, "lastLifeTimeFb", obj.lastLifeTimeFb);
            obj.email = Json.Deserializer.SafeString(Dict, "email", obj.email);
            obj.fbuid = Json.Deserializer.SafeString(Dict, "fbuid", obj.fbuid);
            obj.firstName = Json.Deserializer.SafeString(Dict, "firstName", obj.firstName);
            obj.fullName = Json.Deserializer.SafeString(Dict, "fullName", obj.fullName);
            obj.starterPack = Json.Deserializer.SafeInt(Dict, "starterPack", obj.starterPack);
            // A missing key or a non-array value gives null here and leaves the list empty. Each
            // element is parsed by its own class, so one bad entry still produces a default
            // element at its position.
            List<object> list = Json.Deserializer.SafeObject(Dict, "levels") as List<object>;
            if (list != null)
                foreach (object o in list)
                    obj.levels.Add(LevelData.Deserialize(o));
            list = Json.Deserializer.SafeObject(Dict, "powerups") as List<object>;
            if (list != null)
                foreach (object o in list)
                    obj.powerups.Add(PowerupData.Deserialize(o));
            // SafeIntList is given the current empty list as its fallback, the same way the scalar
            // fields are.
            obj.tutorials = Json.Deserializer.SafeIntList(Dict, "tutorials", obj.tutorials);
            obj.unlockedSections = Json.Deserializer.SafeIntList(Dict, "unlockedSections", obj.unlockedSections);
            obj.mapRescueLevels = Json.Deserializer.SafeIntList(Dict, "mapRescueLevels", obj.mapRescueLevels);
            obj.mapRescueRewardType = Json.Deserializer.SafeInt(Dict, "mapRescueRewardType", obj.mapRescueRewardType);
            obj.mapRescueRewardParam = Json.Deserializer.SafeInt(Dict, "mapRescueRewardParam", obj.mapRescueRewardParam);
            // Each part is replaced only when its key is present, so an older save without a
            // challenge key keeps the fresh challenge created by the field initializer.
            if (Dict.ContainsKey("settings"))
                obj.settings = GameDataSettings.Deserialize(Dict["settings"]);
            if (Dict.ContainsKey("stats"))
                obj.stats = GameDataStats.Deserialize(Dict["stats"]);
            if (Dict.ContainsKey("challenge"))
                obj.challenge = GameDataDailyChallenge.Deserialize(Dict["challenge"]);
        }
        catch (Exception e)
        { Utils.DebugException(e); }

        // Always non-null, so callers check isValid rather than null to tell a parsed save from a
        // rejected one.
        return obj;
    }
}
