/*
 * Drives the settings window: sound, music and notification controls, the Facebook connect state,
 * a sign-in button for the build's game service, and quit and restart actions while a level is
 * open. A Show WindowEvent whose param is above zero opens it in in-game mode for that level id;
 * otherwise it shows the Facebook state. ValueUpdateEvents for GPS, Facebook or all values refresh
 * it while not in game. Hide queues the current GameManager settings to the server as JSON.
 */
using FacebookSupport;
using System;
using UnityEngine;

/// <summary>
/// Renames its GameObject to SettingsWindow in Awake, so WindowEvents named SettingsWindow match
/// this object's name.
/// </summary>
public class SettingsAndroid : MonoBehaviour
{
	void Awake() 
	{
		this.name = "SettingsWindow";
	}
}

/// <summary>
/// Destroys its whole GameObject as soon as it awakes.
/// </summary>
public class SettingsIos : MonoBehaviour
{
	void Awake()
	{
		Destroy(this.gameObject);
	}
}

public class SettingsWindow : SafeEventListener
{
	public tk2dTextMesh titleText;

	public tk2dUIToggleControl soundsToggle;
	public tk2dUIScrollbar soundsScrollbar;

	public tk2dUIToggleControl musicToggle;
	public tk2dUIScrollbar musicScrollbar;

	public tk2dUIToggleControl notificationsToggle;
	public tk2dTextMesh notificationsToggleText;
	
	public GameObject facebookLoadingCont;
	public GameObject facebookOnCont;
	public GameObject facebookOffCont;

	public GameObject feedbackButton;

	public GameObject gameCont;

	public tk2dTextMesh loadingText;
	public tk2dTextMesh facebookConnectTextLong;
	public tk2dTextMesh logOutFacebookText;
	public tk2dTextMesh quitGameText;
	public tk2dTextMesh restartGameText;

	public tk2dTextMesh versionText;
	public tk2dTextMesh idText;

	public tk2dTextMesh feedbackButtonText;

	public tk2dUIItem gpsButtonItem;
	public tk2dTextMesh gpsButtonText;

	public tk2dTextMesh gpsAchievementsText;
	public tk2dTextMesh gpsLeaderboardsText;

	public tk2dSprite[] googleSprites;
	public tk2dSprite[] amazonSprites;

	/// <summary>
	/// True while the window was opened from a level; it stops ValueUpdateEvent refreshes from
	/// switching to the Facebook view.
	/// </summary>
	protected bool isGameLast = false;

	/// <summary>
	/// Level id from the last in-game Show, sent with the quit and restart analytics events.
	/// </summary>
	int lastLevelId = 0;

	// Use this for initialization
	void Start () 
	{
		titleText.Text = T._("Settings");

		notificationsToggleText.Text = T._("Notifications");
		
		loadingText.Text = T._("Connecting...");
		facebookConnectTextLong.Text = Sprintf.s(T._("Connect to Facebook and get %d coins!"), Constants.FACEBOOK_CONNECT_COINS);
		logOutFacebookText.Text = T._("Disconnect");

		feedbackButtonText.Text = T._("Feedback");

		gpsAchievementsText.Text = T._("Achievements");
		gpsLeaderboardsText.Text = T._("Leaderboards");

		// Only one set of service sprites stays enabled, chosen by the build type.
		if (BuildInfo.ANDROID_VERSION == Constants.ANDROID_VERSION_AMAZON)
		{
			foreach (tk2dSprite sprite in googleSprites)
			{
				sprite.Enabled = false;
			}
		}
		else
	   	{
			foreach (tk2dSprite sprite in amazonSprites)
			{
				sprite.Enabled = false;
			}
		}
		
		EventManager.Instance.AddListener(this, "WindowEvent");
		EventManager.Instance.AddListener(this, "ValueUpdateEvent");
	}

	protected override void HandleEvent (IEvent e)
	{
		if (e is WindowEvent) 
		{
			WindowEvent we = e as WindowEvent;
			if (we.name.Equals(this.name))
			{
				if (we.action.Equals("Show")) 
				{
					// param doubles as the level id: for example, param 12 opens in-game mode for
					// level 12, while 0 opens the plain settings.
					isGameLast = we.param > 0;

					initSettings(isGameLast, we.param);
				}
				else
				if (we.action.Equals("Hide")) 
				{
					CommitData();
				}
			}
		}
		else
		if (e is ValueUpdateEvent) 
		{
			ValueUpdateEvent ve = e as ValueUpdateEvent;
			if (ve.type == ValueUpdateEvent.GPS || ve.type == ValueUpdateEvent.FACEBOOK || ve.type == ValueUpdateEvent.ALL)
			{
				if (!isGameLast)
				{
					// Refreshes without a level id; the credits and controls are reloaded from
					// GameManager as well.
					initSettings(false);
				}
			}
		}
	}

	/// <summary>
	/// Builds settings from the controls. A scrollbar value in 0..1 becomes an int volume; for
	/// example, if SETTINGS_AUDIO_MAX were 10, 0.46 rounds to 5, which is then clamped to the
	/// min–max range. GameManager is assigned only when something changed.
	/// </summary>
	protected void onDataUpdate() 
	{
		GameDataSettings newSettings = new GameDataSettings();

		newSettings.sounds = soundsToggle.IsOn;
		newSettings.soundsValue = Mathf.Clamp(Mathf.RoundToInt(soundsScrollbar.Value * Constants.SETTINGS_AUDIO_MAX), Constants.SETTINGS_AUDIO_MIN, Constants.SETTINGS_AUDIO_MAX);

		newSettings.music = musicToggle.IsOn;
		newSettings.musicValue = Mathf.Clamp(Mathf.RoundToInt(musicScrollbar.Value * Constants.SETTINGS_AUDIO_MAX), Constants.SETTINGS_AUDIO_MIN, Constants.SETTINGS_AUDIO_MAX);

		newSettings.notifications = notificationsToggle.IsOn;

		if (!GameManager.Instance.Settings.IsEqual(newSettings))
		{
			GameManager.Instance.Settings = newSettings;
		}
	}

	/// <summary>
	/// Sends whatever GameManager.Settings holds, changed or not, so every Hide queues one update.
	/// </summary>
	public void CommitData()
	{
		ActionData action = new ActionData();
		action.action = Constants.ACTION_SETTINGS_UPDATE;
		action.stringParam1 = Json.Serialize(GameManager.Instance.Settings);
		ConnectionManager.Instance.QueueAction(action);
	}

	/// <summary>
	/// Hides the Facebook and in-game sections and shows only the loading section until something
	/// calls initSettings again.
	/// </summary>
	protected void showLoading()
	{
		Utils.ObjectActive(facebookOffCont, false);
		Utils.ObjectActive(facebookOnCont, false);
		
		Utils.ObjectActive(gameCont, false);
		
		Utils.ObjectActive(facebookLoadingCont, true);
	}

	protected void initSettings(bool isGame = false, int levelId = 0)
	{
		// Credits
		versionText.Text = Sprintf.s("v%s", Constants.VERSION);
		idText.Text = Sprintf.s("ID: %d", GameManager.Instance.UserId);

		// Settings
		GameDataSettings settings = GameManager.Instance.Settings;

		soundsToggle.IsOn = settings.sounds;
		// The inverse of onDataUpdate's mapping: the stored int divided by the max gives the 0..1
		// scrollbar value.
		soundsScrollbar.Value = (float) settings.soundsValue / Constants.SETTINGS_AUDIO_MAX;

		musicToggle.IsOn = settings.music;
		musicScrollbar.Value = (float) settings.musicValue / Constants.SETTINGS_AUDIO_MAX;

		notificationsToggle.IsOn = settings.notifications;

		// Update settings state
		Utils.ObjectActive(facebookLoadingCont, false);
		
		Utils.ObjectActive(gameCont, false);
		
		Utils.ObjectActive(facebookOffCont, false);
		Utils.ObjectActive(facebookOnCont, false);

		if (isGame)
		{
			Utils.ObjectActive(gameCont, true);

			String postFix = String.Empty;
			Constants.Level level = GameUtils.GetLevel(levelId);
			if (level != null)
			{
				// Appends the level name when the id resolves; unknown ids leave the plain label.
				postFix = " " + level.name;
			}
			
			quitGameText.Text = T._("Quit Level") + postFix;
			restartGameText.Text = T._("Restart Level") + postFix;

			lastLevelId = levelId;
		}
		else
		if (InitFacebookScript.IsFacebookEnabled())
		{
			Utils.ObjectActive(facebookOnCont, true);
		}
		else
	   	{
			Utils.ObjectActive(facebookOffCont, true);
		}

		if (BuildInfo.ANDROID_VERSION == Constants.ANDROID_VERSION_AMAZON)
		{
			updateGpsButton(GameCircleMgr.Instance.IsLoggedIn());
		}
		else
	   	{
			updateGpsButton(GPSMgr.Instance.IsLoggedIn());
		}
	}

	protected void updateGpsButton(bool isLoggedIn)
	{
		if (BuildInfo.ANDROID_VERSION == Constants.ANDROID_VERSION_AMAZON)
		{
			gpsButtonText.Text = "GameCircle";
			// Swaps the click handler name, so the same button calls the log-in or the log-out
			// method below.
			gpsButtonItem.SendMessageOnClickMethodName = isLoggedIn ? "AmazonLogOut" : "AmazonLogIn";
		}
		else
		{
			gpsButtonText.Text = isLoggedIn ? T._("Sign Out") : T._("Sign In");
			gpsButtonItem.SendMessageOnClickMethodName = isLoggedIn ? "GoogleLogOut" : "GoogleLogIn";
		}
	}

	public void GoogleLogIn()
	{
		GPSMgr.Instance.LogIn();
	}

	public void GoogleLogOut()
	{
		GPSMgr.Instance.LogOut();

		// Sign-out resets the button immediately, while GoogleLogIn leaves it unchanged.
		updateGpsButton(false);
	}

	public void AmazonLogIn()
	{
		GameCircleMgr.Instance.LogIn();
	}

	public void AmazonLogOut()
	{
		GameCircleMgr.Instance.LogOut();
	}

	public void GoogleAchievements()
	{
		if (BuildInfo.ANDROID_VERSION == Constants.ANDROID_VERSION_AMAZON)
		{
			GameCircleMgr.Instance.ShowAchievements();
		}
		else
		{
			GPSMgr.Instance.ShowAchievements();
		}
	}

	public void GoogleLeaderboards()
	{
		if (BuildInfo.ANDROID_VERSION == Constants.ANDROID_VERSION_AMAZON)
		{
			GameCircleMgr.Instance.ShowLeaderboards();
		}
		else
		{
			GPSMgr.Instance.ShowLeaderboards();
		}
	}

	public void ShowWindow()
	{
		EventManager.Instance.QueueEvent(new WindowEvent("SettingsWindow", "Show"));
	}

	public void ConnectFacebook()
	{
		AnalyticsManager.Instance.SendEvent("ConnectFacebookSettings");
		
		EventManager.Instance.QueueEvent(new FacebookEvent(FacebookEvent.REGISTER));
		
		showLoading();
	}

	public void LogOutFacebook()
	{
		EventManager.Instance.QueueEvent(new FacebookEvent(FacebookEvent.LOG_OUT));
		
		showLoading();
	}

	public void QuitGame()
	{
		// Quit and restart both count as a lost life in the challenge, and both may show a video
		// ad.
		GUIUtils.CheckStarterPackLives();
		
		EventManager.Instance.QueueEvent(new BoardEvent("QuitGame"));
		
		EventManager.Instance.QueueEvent(new WindowEvent("SettingsWindow", "Hide"));

		AnalyticsManager.Instance.SendEventParameter("LevelQuit", lastLevelId);

		GameManager.Instance.UpdateStats();
		
		GameManager.Instance.Challenge.LifeLost();
		
		AdsMgr.Instance.ShowVideoAd();
	}

	public void RestartGame()
	{
		GUIUtils.CheckStarterPackLives();
		
		// Differs from QuitGame only in the extra param 1 on the BoardEvent and in the analytics
		// event name.
		EventManager.Instance.QueueEvent(new BoardEvent("QuitGame", 1));
		
		EventManager.Instance.QueueEvent(new WindowEvent("SettingsWindow", "Hide"));

		AnalyticsManager.Instance.SendEventParameter("LevelRestarted", lastLevelId);
		
		GameManager.Instance.UpdateStats();
		
		GameManager.Instance.Challenge.LifeLost();
		
		AdsMgr.Instance.ShowVideoAd();
	}

	public void FeedbackOpen()
	{
		HelpshiftMgr.Instance.ShowConversation();
	}
}
