/*
 * Builds a RefreshMessagesResult from a parsed JSON dictionary by reading four lists in order:
 * messages, friends, section-unlock friend ids and unlocked section numbers. Each item goes
 * through its own deserializer or Utils parser.
 */
using UnityEngine;
using System.Collections.Generic;

using static Json;

public class RefreshMessagesResult
{
	public List<MessageData> messages = new List<MessageData>();
	public List<FriendData> friends = new List<FriendData>();

	public List<long> sectionUnlockFriends = new List<long>();
	public List<int> unlockedSections = new List<int>();

	public static RefreshMessagesResult Deserialize(object val)
	{
		var result = new RefreshMessagesResult();
		try
		{
			Dictionary<string, object> d = (Dictionary<string, object>)val;

			// A missing key or a non-list value throws, and the swallowed exception leaves this
			// list and all later lists empty.
			var messagesList = d["messages"] as List<object>;
			foreach (var o in messagesList)
			{
				result.messages.Add(MessageData.Deserialize(o));
			}

			var friendsList = d["friends"] as List<object>;
			foreach (var o in friendsList)
			{
				result.friends.Add(FriendData.Deserialize(o));
			}

			var sectionUnlockFriendsList = d["sectionUnlockFriends"] as List<object>;
			foreach (var o in sectionUnlockFriendsList)
			{
				// Items added before a failing parse stay in the list.
				result.sectionUnlockFriends.Add(Utils.ParseLong(o));
			}

			var unlockedSectionsList = d["unlockedSections"] as List<object>;
			foreach (var o in unlockedSectionsList)
			{
				result.unlockedSections.Add(Utils.ParseInt(o));
			}
		}
		catch
		{			
		}
		return result;
	}
}
