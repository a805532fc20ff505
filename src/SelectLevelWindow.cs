/*
 * Level start window. A Show event loads the level's stars and booster slots, and the slots follow
 * powerup updates. Play spends the selected boosters and a life and queues the server actions. It
 * then hands the level and powerup ids to NormalBoardInit before switching to the game through the
 * transition and victory condition windows.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class SelectLevelWindow : SafeEventListener
{
	public BigWindowStar[] bigStars;
	
	public tk2dTextMesh levelText;
	
	public tk2dTextMesh boostersText;
	public tk2dTextMesh playText;
	
	
	private int levelId;
	
	public SelectLevelBooster[] boosters;
	
	/// <summary>
	/// Taken from the Show event: the close is animated only when param2 is 0.
	/// </summary>
	private bool closeAnimate = true;
	
	void Awake()
	{
		boostersText.Text = T._("Select Boosters:");
		playText.Text = T._("Play!");
		
		EventManager.Instance.AddListener(this, "WindowEvent");
		EventManager.Instance.AddListener(this, "ValueUpdateEvent");
	}
	
	public void Close()
	{
		// Hides this window and the friends panel with the same animate flag before returning to
		// the map.
		EventManager.Instance.TriggerEvent(new WindowEvent("SelectLevel", "Hide", closeAnimate));
		EventManager.Instance.TriggerEvent(new WindowEvent("FacebookFriends", "Hide", closeAnimate));
		
		GUIUtils.ReturnToMap();
	}
	
	public void Play()
	{
		if (!GUIUtils.CanPlayLevel()) {
			return;
		}
		
		GUITutorialCont.Instance.OnButtonClick("SelectLevelPlay");
		
		List<int> powerups = new List<int>();
		
		// A selected booster counts only while its stored amount is above zero. Each one used is
		// reported to the server, analytics, stats and the challenge before it goes into the list.
		foreach (SelectLevelBooster booster in boosters) {
			if (booster.IsSelected) {
				
				PowerupData pd = GameManager.Instance.GetPowerup(booster.BoosterId);
				
				if (pd.amount > 0) {
					ActionData action = new ActionData();
					action.action = Constants.ACTION_POWERUP_USED;
					action.intParam1 = booster.BoosterId;
					ConnectionManager.Instance.QueueAction(action);
					
					pd.amount--;
					GameManager.Instance.UpdatePowerup(pd);
					AnalyticsManager.Instance.PowerupUsed(pd.id, levelId);
					
					GameManager.Instance.Stats.PowerupsUsed++;
					GameManager.Instance.Challenge.BoosterUsed();
					
					powerups.Add(booster.BoosterId);
				}
			}
		}
		
		NormalBoardInit.LEVEL = levelId;
		NormalBoardInit.POWERUPS = powerups;
		
		decrementLives();
		
		EventManager.Instance.QueueEvent(new WindowEvent("Transition", "Show", GameUtils.GetLevel(levelId).sectionId));
		
		GUIUtils.HideMapUI(true);
		
		EventManager.Instance.QueueEvent( new WindowEvent("VictoryConditions", "Init", true, levelId, 0) );
		
		
		// The victory conditions are set up now and shown 0.4 s later.
		ThreadsafeTimer.Instance.Later(0.4f, (obj) => {
			EventManager.Instance.QueueEvent( new WindowEvent("VictoryConditions", "Show") );
		});
		
		EventManager.Instance.QueueEvent(new WindowEvent("SelectLevel", "Hide"));
		EventManager.Instance.QueueEvent(new WindowEvent("FacebookFriends", "Hide"));
	}
	
	private void decrementLives()
	{
		ActionData action = new ActionData();
		action.action = Constants.ACTION_LEVEL_STARTED;
		action.intParam1 = levelId;
		ConnectionManager.Instance.QueueAction(action);
		
		// Stamped only when lives were full, so LastLifeTime marks when they first dropped below
		// the maximum; lives never go below zero.
		if (GameManager.Instance.Lives == GameUtils.GetMAX_LIVES()) {
			GameManager.Instance.LastLifeTime = Utils.GetUnixTimestamp();
		}
		
		if (GameManager.Instance.Lives > 0) {
			GameManager.Instance.Lives--;
		}
		
		// Stats is read, changed and written back through the property.
		GameDataStats gds = GameManager.Instance.Stats;
		gds.levelsPlayed++;
		gds.levelsPlayedUnlock++;
		GameManager.Instance.Stats = gds;
		
		GameUtils.GameActive = true;
		GameUtils.ActiveGameId = levelId;
	}
	
	protected override void HandleEvent (IEvent e)
	{
		if (e is WindowEvent) {
			WindowEvent we = (WindowEvent)e;
			
			if (we.name.Equals(name)) {
				
				if (we.action.Equals("Show")) {
					levelId = we.param;
					// E.g. param2 1 makes Close send false as its animate flag.
					closeAnimate = we.param2 == 0;
					initContent();
					
					EventManager.Instance.QueueEvent(new WindowEvent("FacebookFriends", "Show", levelId, 0, 0, 0)); 
					
					GUITutorialCont.Instance.OnWindowOpen(name, levelId);
				}
				else if (we.action.Equals("Call")) {
					// Call goes through OnClick, so a disabled booster ignores it and one with no
					// stock opens the buy window.
					foreach (SelectLevelBooster booster in boosters) {
						if (booster.BoosterId == we.param && !booster.IsSelected) {
							booster.OnClick();
						}
					}
				}
			}
		}
		else if (e is ValueUpdateEvent) {
			ValueUpdateEvent ve = (ValueUpdateEvent)e;
			if (ve.type == ValueUpdateEvent.POWERUPS || ve.type == ValueUpdateEvent.ALL) {
				updateBoosters();
			}
			// Virtual updates set one slot's shown amount from param2 without reading GameManager,
			// then redo its idle effect.
			if (ve.type == ValueUpdateEvent.VIRTUAL_POWERUPS) {
				updateBoosters(ve.param, ve.param2);
			}
		}
	}
	
	private void initContent()
	{
		levelText.Text = GameUtils.GetLevelName(levelId);
		
		// boostersAllowed is false when there is an unfinished tutorial, and then every booster is
		// disabled.
		bool boostersAllowed = true;
		if (LevelTutorials.Instance.GetTutorial(levelId) != null && !GameManager.Instance.IsTutorialDone(levelId)) {
			boostersAllowed = false;
		}
		
		foreach (SelectLevelBooster booster in boosters) {
			// Each setter redraws the slot; UpdateIdleEffect runs last because it reads selection,
			// stock and enabled state.
			booster.IsEnabled = GameUtils.IsPowerupEnabled(booster.BoosterId, levelId) && boostersAllowed;
			booster.IsSelected = false;
			booster.Amount = GameManager.Instance.GetPowerup(booster.BoosterId).amount;
			booster.UpdateIdleEffect(levelId);
		}
		
		LevelData ld = GameManager.Instance.GetLevel(levelId);
		
		for (int i = 0; i < bigStars.Length; i++) {
			// The first ld.stars stars light up: 2 stars across 3 slots gives lit, lit, unlit.
			bigStars[i].SetState(i < ld.stars);
		}
	}
	
	private void updateBoosters()
	{
		foreach (SelectLevelBooster booster in boosters) {
			booster.Amount = GameManager.Instance.GetPowerup(booster.BoosterId).amount;
		}
	}
	
	private void updateBoosters(int boosterId, int amount)
	{
		Utils.DebugLog("Updating booster %d = %d", boosterId, amount);
		foreach (SelectLevelBooster booster in boosters) {
			if (booster.BoosterId == boosterId) {
				booster.Amount = amount;
				booster.UpdateIdleEffect(levelId);
			}
		}
	}
}
