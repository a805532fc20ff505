/*
 * Data records for friends, their per-level results, message targets and invites, built from
 * parsed JSON dictionaries. Each Deserialize reads keys with fallbacks to field defaults and logs
 * any failure instead of rethrowing it, returning whatever was filled. FriendData also indexes its
 * levels by id during Deserialize for GetLevel, and treats sendMessageValue as a set of bit flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FriendLevelData
{
    public int id;
    public int stars;
    public int score;

    public static FriendLevelData Deserialize(object val) {
        FriendLevelData data = new FriendLevelData();

        try {
            // A value that is not a dictionary throws, is logged, and yields a record with all
            // zeros.
            Dictionary<string, object> dict = (Dictionary<string, object>)val;

            data.id = Json.Deserializer.SafeInt(dict, "id", data.id);
            data.stars = Json.Deserializer.SafeInt(dict, "stars", data.stars);
            data.score = Json.Deserializer.SafeInt(dict, "score", data.score);
        }
        catch (Exception ex) {
            Utils.DebugException(ex);
        }

        return data;
    }
}


public class FriendDataScore
{
    public long userId;
    public string fbUid;
    public string gameCenterId;
    public string firstName;
    public int score;
}

public class FriendDataSendMessage
{
    public long userId;
    public string name;
    public string fbUid = string.Empty;
    public int level;
    public string url = string.Empty;
}


public class FacebookInviteData : JSerializable
{
    public string inviteToken;
    public string name;
    public string url;

    string JSerializable.Serialize() {
        // All three keys are always written, in this fixed order.
        return "{\"inviteToken\":" + Json.Serialize(inviteToken) + ",\"name\":" + Json.Serialize(name) + ",\"url\":" + Json.Serialize(url) + "}";
    }

    public static FacebookInviteData Deserialize(object val) {
        FacebookInviteData data = new FacebookInviteData();

        try {
            Dictionary<string, object> dict = (Dictionary<string, object>)val;

            data.inviteToken = Json.Deserializer.SafeString(dict, "inviteToken", data.inviteToken);
            data.name = Json.Deserializer.SafeString(dict, "name", data.name);
            data.url = Json.Deserializer.SafeString(dict, "url", data.url);
        }
        catch (Exception ex) {
            Utils.DebugException(ex);
        }

        return data;
    }

    public static List<FacebookInviteData> DeserializeList(object val) {
        List<FacebookInviteData> ret = new List<FacebookInviteData>();

        try {
            // Each row's Deserialize catches its own errors, so this catch fires only when the
            // value is not a list. Rows keep their input order.
            List<object> list = (List<object>) val;

            foreach (object row in list) {
                ret.Add(Deserialize(row));
            }
        } catch (Exception ex) {
            Utils.DebugException(ex);
        }

        return ret;
    }
}

public class FriendData
{
    public long userId;
    public string fbUid;
    public string gameCenterId;
    public string firstName;
    public string fullName;
    public int sendMessageValue;
    public List<FriendLevelData> levels;
    /// <summary>
    /// Filled only by Deserialize. A later level with the same id replaces the earlier one.
    /// </summary>
    private Dictionary<int, FriendLevelData> levelsCached = new Dictionary<int, FriendLevelData>();

    public bool HasMessageValue(int val) {
        // Bit test: with sendMessageValue 5, HasMessageValue(4) is true and HasMessageValue(2) is
        // false.
        return (sendMessageValue & val) > 0;
    }

    public void SetMessageValue(int val) {
        // Bits are only set here, never cleared.
        sendMessageValue = sendMessageValue | val;
    }

    public FriendLevelData GetLevel(int levelId) {
        // Returns null for any id not seen during Deserialize.
        if (levelsCached.ContainsKey(levelId)) {
            return levelsCached[levelId];
        } else {
            return null;
        }
    }

    public int GetHighestLevel() {

        // Starts at FIRST_LEVEL and takes the largest id with more than MIN_STARS stars. It then
        // returns the level after that one, or the id itself when GetNextLevel has none.
        int highestLevelId = Constants.FIRST_LEVEL;

        foreach (FriendLevelData level in levels) {
            if (level.stars > Constants.MIN_STARS) {
                highestLevelId = Mathf.Max(highestLevelId, level.id);
            }
        }

        Constants.Level nextLevel = GameUtils.GetNextLevel(highestLevelId);

        if (nextLevel == null) {
            return highestLevelId;
        }

        return nextLevel.id;
    }

    public static FriendData Deserialize(object val) {
        FriendData data = new FriendData();

        try {
            Dictionary<string, object> dict = (Dictionary<string, object>)val;

            data.userId = Json.Deserializer.SafeLong(dict, "userId", data.userId);
            data.fbUid = Json.Deserializer.SafeString(dict, "fbUid", data.fbUid);
            data.gameCenterId = Json.Deserializer.SafeString(dict, "gameCenterId", data.fbUid);
            data.firstName = Json.Deserializer.SafeString(dict, "firstName", data.firstName);
            data.fullName = Json.Deserializer.SafeString(dict, "fullName", data.fullName);
            data.sendMessageValue = Json.Deserializer.SafeInt(dict, "sendMessageValue", data.sendMessageValue);

            // The list is created before the levels key is read, so a missing key leaves an empty
            // list rather than null, and the fields read above are kept.
            data.levels = new List<FriendLevelData>();

            List<object> levelsList = dict["levels"] as List<object>;

            foreach (object row in levelsList) {
                FriendLevelData level = FriendLevelData.Deserialize(row);
                data.levels.Add(level);
                // Each level goes into both the ordered list and the id lookup used by GetLevel.
                data.levelsCached[level.id] = level;
            }

        } catch (Exception ex) {
            Utils.DebugException(ex);
        }

        return data;
    }

    public static List<FriendData> DeserializeList(object val) {
        List<FriendData> ret = new List<FriendData>();

        try {
            List<object> list = (List<object>) val;

            foreach (object row in list) {
                ret.Add(Deserialize(row));
            }
        } catch (Exception ex) {
            Utils.DebugException(ex);
        }

        return ret;
    }
}
