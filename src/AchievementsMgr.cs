using System.Collections.Generic;

/// <summary>
/// Reports achievements to the sign-in service of the build. Progress is set on every change of a
/// counter, so a call only compares numbers unless its target is newly reached; a target reached while
/// signed out is reported by the first call after signing in.
/// </summary>
public class AchievementsMgr {
	private static AchievementsMgr instance;
	public static AchievementsMgr Instance {
		get {
			if (instance == null) {
				instance = new AchievementsMgr();
			}
			return instance;
		}
	}

	private HashSet<string> reported = new HashSet<string>();

	public void SetAchievementProgress(string id, int value, int target) {
		if (value < target || reported.Contains(id)) {
			return;
		}
		if (BuildInfo.ANDROID_VERSION == Constants.ANDROID_VERSION_AMAZON) {
			if (GameCircleMgr.Instance.IsLoggedIn()) {
				GameCircleMgr.Instance.UnlockAchievement(id);
				reported.Add(id);
			}
		}
		else if (GPSMgr.Instance.IsLoggedIn()) {
			GPSMgr.Instance.UnlockAchievement(id);
			reported.Add(id);
		}
	}
}
