/*
 * Keeps the player's stored settings and data in a singleton backed by PlayerPrefs and created on
 * first use. The first Instance access runs init, which reads each key once, parses the JSON lists
 * and falls back to defaults; after that, reads come from fields. Every property setter calls
 * commit, which rewrites all keys and saves. Assigning a new list therefore persists it, but
 * changing a returned list in place is written only when some later setter runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal class MobilePrefs
{
	private bool _userRegistered;
	private long _userId;
	private string _authHash;
	private string _gameData;
	private long _lastLocalHistoryId;
	private string _deviceHash;
	private string _currentVersion;
	private int _currentVersionCount;
	private bool _ratePopupEnabled;
	private bool _pushPopupEnabled;
	private bool _gpsEnabled;
	private bool _helpOpened;
	private int _lastSocialPopup;
	private int _lastPushPopup;
	private int _lastWheelTime;
	private int _highestLevelId;
	private List<ActionData> _localHistory = new List<ActionData>();
	private List<LocalNotificationInfo> _localNotifications = new List<LocalNotificationInfo>();
	private List<Constants.LevelUpdate> _updatedLevels = new List<Constants.LevelUpdate>();
	private List<int> _randomFactIds = new List<int>();
	private List<IAPInfoApple> _iapDataApple = new List<IAPInfoApple>();
	private List<IAPInfoAmazon> _iapDataAmazon = new List<IAPInfoAmazon>();

	/*
	 * Singleton 
	 */
	private static MobilePrefs s_Instance = null;
	/// <summary>
	/// init runs inside this first access and may itself call setters, and therefore commit, to
	/// fill in missing game data or a device hash.
	/// </summary>
	public static MobilePrefs Instance {
		get {
			if (s_Instance == null) {
				s_Instance = new MobilePrefs();
				s_Instance.init();
			}
			return s_Instance;
		}
	}

	/// <summary>
	/// Each setter commits at once, so a run of assignments rewrites and saves every key once per
	/// assignment.
	/// </summary>
	public bool IsUserRegistered {
		get { return _userRegistered; }
		set { _userRegistered = value; commit(); }
	}

	public long UserId {
		get { return _userId; }
		set { _userId = value; commit(); }
	}

	public int HighestLevelId {
		get { return _highestLevelId; }
		set { _highestLevelId = value; commit(); }
	}

	public string AuthHash {
		get { return _authHash; }
		set { _authHash = value; commit(); }
	}
	
	/// <summary>
	/// Assigning through the DeviceHash setter stores the new hash right away.
	/// </summary>
	public void GenerateDeviceHash() {
		DeviceHash = HashGenerator.Generate();
	}

	public string DeviceHash {
		get { return _deviceHash; }
		set { _deviceHash = value; commit(); }
	}

	public string GameDataString {
	    get { return _gameData; }
	    set { _gameData = value; commit(); }
	}
	
	public long LastLocalHistoryId {
		get { return _lastLocalHistoryId; }
		set { _lastLocalHistoryId = value; commit(); }
	}
	
	public List<ActionData> LocalHistory {
		get { return _localHistory; }
		set { _localHistory = value; commit(); }
	}

	/// <summary>
	/// Goes through the setter so that the emptied list is committed at once.
	/// </summary>
	public void ClearLocalNotifications() {
		LocalNotifications = new List<LocalNotificationInfo>();
	}

	public List<LocalNotificationInfo> LocalNotifications {
		get { return _localNotifications; }
		set { _localNotifications = value; commit(); }
	}

	public List<Constants.LevelUpdate> UpdatedLevels {
		get { return _updatedLevels; }
		set { _updatedLevels = value; commit(); }
	}

	public List<int> RandomFactIds {
		get { return _randomFactIds; }
		set { _randomFactIds = value; commit(); }
	}

	public string CurrentVersion {
		get { return _currentVersion; }
		set { _currentVersion = value; commit(); }
	}

	public int CurrentVersionCount {
		get { return _currentVersionCount; }
		set { _currentVersionCount = value; commit(); }
	}

	public bool RatePopupEnabled {
		get { return _ratePopupEnabled; }
		set { _ratePopupEnabled = value; commit(); }
	}

	public bool PushPopupEnabled {
		get { return _pushPopupEnabled; }
		set { _pushPopupEnabled = value; commit(); }
	}

	public bool GpsEnabled {
		get { return _gpsEnabled; }
		set { _gpsEnabled = value; commit(); }
	}

	public bool HelpOpened {
		get { return _helpOpened; }
		set { _helpOpened = value; commit(); }
	}

	public int LastSocialPopup {
		get { return _lastSocialPopup; }
		set { _lastSocialPopup = value; commit(); }
	}

	public int LastPushPopup {
		get { return _lastPushPopup; }
		set { _lastPushPopup = value; commit(); }
	}

	public int LastWheelTime {
		get { return _lastWheelTime; }
		set { _lastWheelTime = value; commit(); }
	}

	public List<IAPInfoApple> IAPDataApple {
		get { return _iapDataApple; }
		set { _iapDataApple = value; commit(); }
	}

	public List<IAPInfoAmazon> IAPDataAmazon {
		get { return _iapDataAmazon; }
		set { _iapDataAmazon = value; commit(); }
	}

	/// <summary>
	/// Written by hand as JSON with id and receipt keys; init reads these same keys back directly.
	/// </summary>
	public class IAPInfoApple : JSerializable {
		public string id;
		public string receipt;

		/// <summary>
		/// Implemented explicitly, so it can be called only through a JSerializable reference.
		/// </summary>
		string JSerializable.Serialize() {
			return "{" +
				"\"id\":" + Json.Serialize(id) + "," +
					"\"receipt\":" + Json.Serialize(receipt) +
					"}";
		}
	}

	public class IAPInfoAmazon : JSerializable {
		public string userId;
		public string receiptId;
		
		string JSerializable.Serialize() {
			return "{" +
				"\"userId\":" + Json.Serialize(userId) + "," +
					"\"receiptId\":" + Json.Serialize(receiptId) +
					"}";
		}
	}

	/// <summary>
	/// Serialized with time, body and id keys, which Deserialize reads back.
	/// </summary>
	public class LocalNotificationInfo : JSerializable {
		public int time;
		public string body;
		public int id;

		string JSerializable.Serialize() {
			return "{" +
				"\"time\":" + Json.Serialize(time) + "," +
					"\"body\":" + Json.Serialize(body) + "," +
					"\"id\":" + Json.Serialize(id) +
					"}";
		}

		/// <summary>
		/// The new object's own values (0, null, 0) are passed as the fallbacks to the Safe
		/// readers. If val is not a string-keyed dictionary, the cast exception is swallowed and
		/// those defaults are returned.
		/// </summary>
		public static LocalNotificationInfo Deserialize(object val) {
			LocalNotificationInfo info = new LocalNotificationInfo();
			try {
				Dictionary<string, object> m = (Dictionary<string, object>) val;
				info.time = Json.Deserializer.SafeInt(m, "time", info.time);
				info.body = Json.Deserializer.SafeString(m, "body", info.body);
				info.id = Json.Deserializer.SafeInt(m, "id", info.id);
			} catch (Exception) {
			}
			return info;
		}
	}

	private void init() {
		// Booleans are stored as ints and read back as true when greater than zero. userId and
		// highestLevelId are stored as strings and parsed.
		_userRegistered = PlayerPrefs.GetInt("userRegistered", 0) > 0;
		_userId = Utils.ParseLong(PlayerPrefs.GetString("userId", "0"));
		_highestLevelId = Utils.ParseInt(PlayerPrefs.GetString("highestLevelId", "0"));
		_authHash = PlayerPrefs.GetString("authHash", string.Empty);
		_deviceHash = PlayerPrefs.GetString("deviceHash", string.Empty);
		_gameData = PlayerPrefs.GetString("gameData", string.Empty);
		// lastLocalHistoryId defaults to 1, not 0, when the key is absent.
		_lastLocalHistoryId = Utils.ParseLong(PlayerPrefs.GetString("lastLocalHistoryId", "1"));
		_currentVersion = PlayerPrefs.GetString("currentVersion", string.Empty);
		_currentVersionCount = PlayerPrefs.GetInt("currentVersionCount", 0);
		// Rate and push popups default to enabled on a fresh install; GPS and help default to off.
		_ratePopupEnabled = PlayerPrefs.GetInt("ratePopupEnabled", 1) > 0;
		_pushPopupEnabled = PlayerPrefs.GetInt("pushPopupEnabled", 1) > 0;
		_gpsEnabled = PlayerPrefs.GetInt("gpsEnabled", 0) > 0;
		_helpOpened = PlayerPrefs.GetInt("helpOpened", 0) > 0;
		_lastSocialPopup = PlayerPrefs.GetInt("lastSocialPopup", 0);
		_lastPushPopup = PlayerPrefs.GetInt("lastPushPopup", 0);
		_lastWheelTime = PlayerPrefs.GetInt("lastWheelTime", 0);

		// Each list is rebuilt from a JSON array string. Anything that does not parse to an array
		// leaves it empty. An exception partway through is swallowed, keeping the items added
		// before it.
		_localHistory = new List<ActionData>();
		String localHistoryString = PlayerPrefs.GetString("localHistory", string.Empty);
		try {
			List<object> localHistory = Json.Deserialize(localHistoryString) as List<object>;
			if (localHistory != null) {
				foreach (object obj in localHistory) {
					ActionData action = ActionData.Deserialize(obj);
					_localHistory.Add(action);
				}
			}
		} catch (Exception) {
		}

		_localNotifications = new List<LocalNotificationInfo>();
		String localNotificationsString = PlayerPrefs.GetString("localNotifications", string.Empty);
		try {
			List<object> localNotifications = Json.Deserialize(localNotificationsString) as List<object>;
			if (localNotifications != null) {
				foreach (object obj in localNotifications) {
					LocalNotificationInfo info = LocalNotificationInfo.Deserialize(obj);
					_localNotifications.Add(info);
				}
			}
		} catch (Exception) {
		}

		_updatedLevels = new List<Constants.LevelUpdate>();
		String updatedLevelsString = PlayerPrefs.GetString("updatedLevels", string.Empty);
		try {
			List<object> updatedLevels = Json.Deserialize(updatedLevelsString) as List<object>;
			if (updatedLevels != null) {
				foreach (object obj in updatedLevels) {
					Constants.LevelUpdate level = Constants.LevelUpdate.Deserialize(obj);
					_updatedLevels.Add(level);
				}
			}
		} catch (Exception) {
		}

		_randomFactIds = new List<int>();
		String randomFactIds = PlayerPrefs.GetString("randomFactIds", string.Empty);
		try {
			List<object> factIds = Json.Deserialize(randomFactIds) as List<object>;
			if (factIds != null) {
				foreach (object obj in factIds) {
					int factId = Utils.ParseInt(obj);
					_randomFactIds.Add(factId);
				}
			}
		} catch (Exception) {
		}

		_iapDataApple = new List<IAPInfoApple>();
		string iapDataAppleString = PlayerPrefs.GetString("iapDataApple", string.Empty);
		try {
			List<object> iapData = Json.Deserialize(iapDataAppleString) as List<object>;
			if (iapData != null) {
				foreach (object obj in iapData) {
					// Apple and Amazon entries are read by key. A missing key or an entry that is
					// not a dictionary throws, which stops that list at that entry.
					Dictionary<string, object> map = obj as Dictionary<string, object>;
					IAPInfoApple info = new IAPInfoApple();
					info.id = map["id"] as string;
					info.receipt = map["receipt"] as string;
					_iapDataApple.Add(info);
				}
			}
		} catch (Exception) {
		}

		_iapDataAmazon = new List<IAPInfoAmazon>();
		string iapDataAmazonString = PlayerPrefs.GetString("iapDataAmazon", string.Empty);
		try {
			List<object> iapData = Json.Deserialize(iapDataAmazonString) as List<object>;
			if (iapData != null) {
				foreach (object obj in iapData) {
					Dictionary<string, object> map = obj as Dictionary<string, object>;
					IAPInfoAmazon info = new IAPInfoAmazon();
					info.userId = map["userId"] as string;
					info.receiptId = map["receiptId"] as string;
					_iapDataAmazon.Add(info);
				}
			}
		} catch (Exception) {
		}

		// Missing game data is filled with the serialized default and committed at once. That
		// commit also writes every other value loaded above.
		if (_gameData == null || _gameData.Equals(string.Empty)) {
			GameDataString = Json.Serialize(GameData.Default());
		}
		// A device hash shorter than 32 characters counts as missing and is regenerated.
		if (_deviceHash == null || _deviceHash.Length < 32) {
			GenerateDeviceHash();
		}
	}

	/// <summary>
	/// Writes every field, not just the one that changed, then calls PlayerPrefs.Save. Lists go
	/// through Json.Serialize, so their elements must come out in the form init parses back.
	/// </summary>
	private void commit() {
		PlayerPrefs.SetInt("userRegistered", _userRegistered ? 1 : 0);
		PlayerPrefs.SetString("userId", _userId.ToString());
		// highestLevelId is an int but is written as a string, to match init, which parses it with
		// Utils.ParseInt.
		PlayerPrefs.SetString("highestLevelId", _highestLevelId.ToString());
		PlayerPrefs.SetString("authHash", _authHash);
		PlayerPrefs.SetString("gameData", _gameData);
		PlayerPrefs.SetString("lastLocalHistoryId", _lastLocalHistoryId.ToString());
		PlayerPrefs.SetString("deviceHash", _deviceHash);
		PlayerPrefs.SetString("currentVersion", _currentVersion);
		PlayerPrefs.SetInt("currentVersionCount", _currentVersionCount);
		PlayerPrefs.SetInt("ratePopupEnabled", _ratePopupEnabled ? 1 : 0);
		PlayerPrefs.SetInt("pushPopupEnabled", _pushPopupEnabled ? 1 : 0);
		PlayerPrefs.SetInt("gpsEnabled", _gpsEnabled ? 1 : 0);
		PlayerPrefs.SetInt("helpOpened", _helpOpened ? 1 : 0);
		PlayerPrefs.SetInt("lastSocialPopup", _lastSocialPopup);
		PlayerPrefs.SetInt("lastPushPopup", _lastPushPopup);
		PlayerPrefs.SetInt("lastWheelTime", _lastWheelTime);
		PlayerPrefs.SetString("localHistory", Json.Serialize(_localHistory));
		PlayerPrefs.SetString("localNotifications", Json.Serialize(_localNotifications));
		PlayerPrefs.SetString("updatedLevels", Json.Serialize(_updatedLevels));
		PlayerPrefs.SetString("randomFactIds", Json.Serialize(_randomFactIds));
		PlayerPrefs.SetString("iapDataApple", Json.Serialize(_iapDataApple));
		PlayerPrefs.SetString("iapDataAmazon", Json.Serialize(_iapDataAmazon));
		// PlayerPrefs.Save writes the preferences to disk on every commit.
		PlayerPrefs.Save();
	}
}
