/*
 * Parses a sync reply dictionary into a SyncResult. Scalars go through the Safe helpers, and
 * "data" is read by indexer. serverParams and the four lists are read only when their keys exist.
 * A failure anywhere is swallowed, and the object is returned as filled so far.
 */
using UnityEngine;
using System.Collections.Generic;

using static Json;

public class SyncResult
{
	public SyncResult()
	{
	}

	/// <summary>
	/// Stays -1 when the input is not a dictionary, because the failed cast skips every assignment.
	/// </summary>
	public int result = -1;
	public string sessionId;
	public int gameSessionId;
	public int highestLevelId;
	public GameData data;
	public List<FriendData> friends = new List<FriendData>();
	public List<MessageData> messages = new List<MessageData>();
	public List<long> localHistory = new List<long>();
	public List<Constants.LevelUpdate> levels = new List<Constants.LevelUpdate>();
	/// <summary>
	/// Starts with constructor defaults, so callers get usable thresholds when "serverParams" is
	/// absent or parsing stops early.
	/// </summary>
	public SyncServerParameters serverParams = new SyncServerParameters();

	public static SyncResult Deserialize(object val)
	{
		var result = new SyncResult();
		try
		{
			Dictionary<string, object> d = (Dictionary<string, object>)val;
			result.result = Deserializer.SafeInt(d, "result", result.result);
			result.sessionId = Deserializer.SafeString(d, "sessionId", result.sessionId);
			result.gameSessionId = Deserializer.SafeInt(d, "gameSessionId", result.gameSessionId);
			result.highestLevelId = Deserializer.SafeInt(d, "highestLevelId", result.highestLevelId);
			// "data" is required: if it is missing, the indexer throws, and serverParams and every
			// list are skipped while the four scalars above stay set.
			result.data = GameData.Deserialize(d["data"]);

			if(d.ContainsKey("serverParams"))
			{
				result.serverParams = SyncServerParameters.Deserialize(d["serverParams"]);
			}

			if(d.ContainsKey("localHistory"))
			{
				var localHistoryList = d["localHistory"] as List<object>;
				// A value that is not a list becomes null through the as cast and throws in
				// foreach, ending parsing.
				foreach (var o in localHistoryList)
				{
					result.localHistory.Add(Utils.ParseLong(o));
				}
			}
			if(d.ContainsKey("friends"))
			{
				var friendsList = d["friends"] as List<object>;
				foreach (var o in friendsList)
				{
					result.friends.Add(FriendData.Deserialize(o));
				}
			}
			if(d.ContainsKey("messages"))
			{
				var messagesList = d["messages"] as List<object>;
				foreach (var o in messagesList)
				{
					result.messages.Add(MessageData.Deserialize(o));
				}
			}
			if(d.ContainsKey("levels"))
			{
				var levelsList = d["levels"] as List<object>;
				foreach (var o in levelsList)
				{
					result.levels.Add(Constants.LevelUpdate.Deserialize(o));
				}
			}		
		}
		catch
		{
		}
		return result;
	}
}
