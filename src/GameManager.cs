using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The player's state while the game runs, created on first use with the state of a first install.
/// Init loads it from a GameData (the local save at start, the server's copy after a sync); every
/// change is written back to MobilePrefs.GameDataString, so offline progress survives a restart.
/// The constructor must not touch MobilePrefs: MobilePrefs' first load reads the profile here.
/// </summary>
public class GameManager
{
	private GameData data = GameData.Default();
	private List<FriendData> friends = new List<FriendData>();
	private List<MessageData> messages = new List<MessageData>();
	private List<long> sectionUnlockFriends = new List<long>();

	private static GameManager s_Instance = null;
	public static GameManager Instance {
		get {
			if (s_Instance == null) {
				s_Instance = new GameManager();
			}
			return s_Instance;
		}
	}

	/// <summary>
	/// Replaces the whole player state with copies of d's parts; friends and messages stay.
	/// </summary>
	public void Init(GameData d) {
		data = copy(d);
		applySettings();
	}

	/// <summary>
	/// A fresh copy of the state, which the caller may change freely.
	/// </summary>
	public GameData GetSyncData() {
		return copy(data);
	}

	private static GameData copy(GameData d) {
		GameData c = new GameData();
		c.userId = d.userId;
		c.authHash = d.authHash;
		c.coins = d.coins;
		c.lives = d.lives;
		c.lastLifeTime = d.lastLifeTime;
		c.lastLifeTimeFb = d.lastLifeTimeFb;
		c.email = d.email;
		c.fbuid = d.fbuid;
		c.firstName = d.firstName;
		c.fullName = d.fullName;
		c.starterPack = d.starterPack;
		foreach (LevelData l in d.levels) {
			c.levels.Add(l.Copy());
		}
		foreach (PowerupData p in d.powerups) {
			c.powerups.Add(p.Copy());
		}
		c.tutorials = new List<int>(d.tutorials);
		c.unlockedSections = new List<int>(d.unlockedSections);
		c.mapRescueLevels = new List<int>(d.mapRescueLevels);
		c.mapRescueRewardType = d.mapRescueRewardType;
		c.mapRescueRewardParam = d.mapRescueRewardParam;
		c.settings = d.settings.Copy();
		c.stats = d.stats.Copy();
		c.challenge = d.challenge.Copy();
		return c;
	}

	private void save() {
		MobilePrefs.Instance.GameDataString = Json.Serialize(data);
	}

	private void applySettings() {
		AudioMgr.Instance.ApplySettings(data.settings);
	}

	public long UserId {
		get { return data.userId; }
	}

	public int Coins {
		get { return data.coins; }
		set { data.coins = value; save(); }
	}

	/// <summary>
	/// Reading gives back one life per LIVES_UPDATE_TIME since LastLifeTime, up to MAX_LIVES, and
	/// moves LastLifeTime on by the periods used; at the maximum the clock stops until a life is
	/// spent from full (SelectLevelWindow restarts it then).
	/// </summary>
	public int Lives {
		get {
			int period = GameUtils.GetLIVES_UPDATE_TIME();
			int back = Mathf.Min((Utils.GetUnixTimestamp() - data.lastLifeTime) / period, GameUtils.GetMAX_LIVES() - data.lives);
			if (back > 0) {
				data.lives += back;
				data.lastLifeTime += back * period;
				save();
				EventManager.Instance.QueueEvent(new ValueUpdateEvent(ValueUpdateEvent.LIVES));
			}
			return data.lives;
		}
		set { data.lives = value; save(); }
	}

	public int LastLifeTime {
		get { return data.lastLifeTime; }
		set { data.lastLifeTime = value; save(); }
	}

	public string Email {
		get { return data.email; }
		set { data.email = value; save(); }
	}

	public string Fbuid {
		get { return data.fbuid ?? string.Empty; }
		set { data.fbuid = value; save(); }
	}

	public string FirstName {
		get { return data.firstName ?? string.Empty; }
		set { data.firstName = value; save(); }
	}

	public string FullName {
		get { return data.fullName ?? string.Empty; }
		set { data.fullName = value; save(); }
	}

	public bool IsFacebookValid {
		get { return Fbuid.Length > 0; }
	}

	public int StarterPack {
		get { return data.starterPack; }
		set { data.starterPack = value; save(); }
	}

	/// <summary>
	/// The live object: callers change its fields, then set it back or call UpdateStats to save.
	/// </summary>
	public GameDataStats Stats {
		get { return data.stats; }
		set { data.stats = value; save(); }
	}

	public void UpdateStats() {
		save();
	}

	/// <summary>
	/// Setting stores a copy, saves it and applies the sound and music settings.
	/// </summary>
	public GameDataSettings Settings {
		get { return data.settings; }
		set { data.settings = value.Copy(); save(); applySettings(); }
	}

	public GameDataDailyChallenge Challenge {
		get { return data.challenge; }
	}

	public void UpdateDailyChallenge() {
		save();
	}

	public GameDataWheel Wheel { get; set; } = new GameDataWheel();

	/// <summary>
	/// The reward of the next map rescue; each rescue's answer brings the one after.
	/// </summary>
	public int MapRescueRewardType {
		get { return data.mapRescueRewardType; }
		set { data.mapRescueRewardType = value; save(); }
	}

	public int MapRescueRewardParam {
		get { return data.mapRescueRewardParam; }
		set { data.mapRescueRewardParam = value; save(); }
	}

	public void AddMapRescueLevel(int levelId) {
		if (!data.mapRescueLevels.Contains(levelId)) {
			data.mapRescueLevels.Add(levelId);
			save();
		}
	}

	public bool IsMapRescueDone(int levelId) {
		return data.mapRescueLevels.Contains(levelId);
	}

	//
	//  Levels, powerups, tutorials
	//

	/// <summary>
	/// A copy of the stored record, or an empty one for a level never played; change it and pass it
	/// to UpdateLevel.
	/// </summary>
	public LevelData GetLevel(int levelId) {
		LevelData l = data.levels.Find(x => x.id == levelId);
		return l != null ? l.Copy() : new LevelData(levelId, 0, 0, 0);
	}

	public void UpdateLevel(LevelData level) {
		data.levels.RemoveAll(x => x.id == level.id);
		data.levels.Add(level.Copy());
		save();
	}

	public bool IsLevelCompleted(int levelId) {
		return GetLevel(levelId).stars > Constants.MIN_STARS;
	}

	public int GetAllStars() {
		int stars = 0;
		foreach (LevelData l in data.levels) {
			stars += l.stars;
		}
		return stars;
	}

	/// <summary>
	/// The first level in map order that is not completed, or the last completed one when that level
	/// lies in a locked section (or when every level is completed).
	/// </summary>
	public int GetHighestUnlockedLevelId() {
		int levelId = Constants.FIRST_LEVEL;
		foreach (Constants.Level l in Constants.getLEVELSList()) {
			if (!isSectionUnlocked(l.sectionId)) {
				break;
			}
			levelId = l.id;
			if (!IsLevelCompleted(l.id)) {
				break;
			}
		}
		return levelId;
	}

	/// <summary>
	/// A copy of the stock, or an empty one; change it and pass it to UpdatePowerup.
	/// </summary>
	public PowerupData GetPowerup(int powerupId) {
		PowerupData p = data.powerups.Find(x => x.id == powerupId);
		return p != null ? p.Copy() : new PowerupData(powerupId, 0);
	}

	public void UpdatePowerup(PowerupData powerup) {
		data.powerups.RemoveAll(x => x.id == powerup.id);
		data.powerups.Add(powerup.Copy());
		save();
	}

	/// <summary>
	/// A powerup tutorial needs one to use: the player gets one if they have none, and the
	/// board's powerup list, already shown, is told.
	/// </summary>
	public void InitInitialPowerup(int powerupId) {
		PowerupData p = GetPowerup(powerupId);
		if (p.amount < 1) {
			p.amount = 1;
			UpdatePowerup(p);
			EventManager.Instance.QueueEvent(new ValueUpdateEvent(ValueUpdateEvent.POWERUPS));
		}
	}

	public bool IsTutorialDone(int tutorialId) {
		return data.tutorials.Contains(tutorialId);
	}

	public void SetTutorialDone(int tutorialId) {
		if (!data.tutorials.Contains(tutorialId)) {
			data.tutorials.Add(tutorialId);
			save();
		}
	}

	//
	//  Sections
	//

	public List<long> SectionUnlockFriends {
		get { return sectionUnlockFriends; }
		set { sectionUnlockFriends = value ?? new List<long>(); }
	}

	public List<int> UnlockedSections {
		set { data.unlockedSections = value ?? new List<int>(); save(); }
	}

	/// <summary>
	/// The section of the first level has no lock.
	/// </summary>
	private bool isSectionUnlocked(int sectionId) {
		List<Constants.Level> levels = Constants.getLEVELSList();
		return data.unlockedSections.Contains(sectionId) || (levels.Count > 0 && levels[0].sectionId == sectionId);
	}

	private Constants.Level getFirstLockedLevel() {
		foreach (Constants.Level l in Constants.getLEVELSList()) {
			if (!isSectionUnlocked(l.sectionId)) {
				return l;
			}
		}
		return null;
	}

	/// <summary>
	/// The section of the first level, in map order, that is still locked; null when all are open.
	/// </summary>
	public Constants.Section GetNextSectionToUnlock() {
		Constants.Level l = getFirstLockedLevel();
		return l != null ? GameUtils.GetSection(l.sectionId) : null;
	}

	public void UnlockSection(int sectionId) {
		if (!data.unlockedSections.Contains(sectionId)) {
			data.unlockedSections.Add(sectionId);
			save();
			EventManager.Instance.QueueEvent(new ValueUpdateEvent(ValueUpdateEvent.MAP));
		}
	}

	/// <summary>
	/// Opens the next section once the player has completed the level before it and has either its
	/// unlockStars or NUM_SECTION_UNLOCK_FRIENDS friends who helped.
	/// </summary>
	public void CheckSectionUnlock() {
		Constants.Level l = getFirstLockedLevel();
		Constants.Section section = l != null ? GameUtils.GetSection(l.sectionId) : null;
		if (section != null && IsLevelCompleted(l.previousLevelId) &&
			(GetAllStars() >= section.unlockStars || sectionUnlockFriends.Count >= Constants.NUM_SECTION_UNLOCK_FRIENDS)) {
			UnlockSection(section.id);
		}
	}

	//
	//  Friends and messages (from the server, not saved)
	//

	public List<FriendData> Friends {
		get { return friends; }
		set { friends = value ?? new List<FriendData>(); }
	}

	public List<MessageData> Messages {
		get { return messages; }
		set { messages = value ?? new List<MessageData>(); }
	}

	/// <summary>
	/// Facebook friends who could be invited, filled by whoever reads them from Facebook.
	/// </summary>
	public List<FacebookInviteData> InviteFriends { get; set; } = new List<FacebookInviteData>();

	public void RemoveMessage(int messageId) {
		messages.RemoveAll(m => m.messageId == messageId);
	}

	public FriendData GetFriendById(long userId) {
		return friends.Find(f => f.userId == userId);
	}

	/// <summary>
	/// Friends not yet sent a message of this type today: those who play (have level results) come
	/// first in main, the others in rest.
	/// </summary>
	public void GetSendMessageFriends(int messageType, out List<FriendDataSendMessage> main, out List<FriendDataSendMessage> rest) {
		main = new List<FriendDataSendMessage>();
		rest = new List<FriendDataSendMessage>();
		foreach (FriendData f in friends) {
			if (f.HasMessageValue(messageType)) {
				continue;
			}
			bool plays = f.levels != null && f.levels.Count > 0;
			FriendDataSendMessage m = new FriendDataSendMessage();
			m.userId = f.userId;
			m.name = f.firstName;
			m.fbUid = f.fbUid ?? string.Empty;
			m.level = plays ? f.GetHighestLevel() : 0;
			(plays ? main : rest).Add(m);
		}
	}

	public List<FriendDataSendMessage> GetSendMessageFriendsInvite() {
		List<FriendDataSendMessage> list = new List<FriendDataSendMessage>();
		foreach (FacebookInviteData f in InviteFriends) {
			FriendDataSendMessage m = new FriendDataSendMessage();
			m.name = f.name;
			m.fbUid = f.inviteToken ?? string.Empty;
			m.url = f.url ?? string.Empty;
			list.Add(m);
		}
		return list;
	}

	private FriendDataScore getPlayerScore(int levelId) {
		FriendDataScore s = new FriendDataScore();
		s.userId = UserId;
		s.fbUid = Fbuid;
		s.gameCenterId = string.Empty;
		s.firstName = FirstName;
		s.score = GetLevel(levelId).score;
		return s;
	}

	/// <summary>
	/// The player and the friends, best score first (the player first among equal scores). Friends
	/// with no score on the level are listed only when includeAll is set.
	/// </summary>
	public List<FriendDataScore> GetSortedLevelFriendsIncludingPlayer(int levelId, bool includeAll) {
		List<FriendDataScore> list = new List<FriendDataScore>();
		list.Add(getPlayerScore(levelId));
		foreach (FriendData f in friends) {
			FriendLevelData l = f.GetLevel(levelId);
			if (!includeAll && (l == null || l.score <= 0)) {
				continue;
			}
			FriendDataScore s = new FriendDataScore();
			s.userId = f.userId;
			s.fbUid = f.fbUid;
			s.gameCenterId = f.gameCenterId;
			s.firstName = f.firstName;
			s.score = l != null ? l.score : 0;
			list.Add(s);
		}
		return list.OrderByDescending(s => s.score).ToList();
	}

	/// <summary>
	/// For a player without friends: three made-up friends with scores between the level's one-star
	/// and three-star scores, and the player.
	/// </summary>
	public List<FriendDataScore> GetSortedLevelFakeFriendsIncludingPlayer(int levelId) {
		List<FriendDataScore> list = new List<FriendDataScore>();
		list.Add(getPlayerScore(levelId));
		Constants.Level level = GameUtils.GetLevel(levelId);
		foreach (long id in new long[] { Constants.USER_RANDOM1, Constants.USER_RANDOM2, Constants.USER_RANDOM3 }) {
			FriendData f = GameUtils.GetFakeFriend((int)id);
			FriendDataScore s = new FriendDataScore();
			s.userId = f.userId;
			s.fbUid = string.Empty;
			s.gameCenterId = string.Empty;
			s.firstName = f.firstName;
			s.score = level != null ? Utils.GetRandomInt(GameUtils.GetLevelStar1Score(level), GameUtils.GetLevelStar3Score(level)) : 0;
			list.Add(s);
		}
		return list.OrderByDescending(s => s.score).ToList();
	}
}
