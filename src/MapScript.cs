using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The map ("Map"): keeps its level markers, the MapLevelCont children named "Level&lt;id&gt;", in step
/// with the player's progress, sends their clicks on to the rescue, unlock or select-level window,
/// and shows or hides itself and its fish on the "Map" window events.
/// </summary>
public class MapScript : SafeEventListener
{
	public FishSectionInitializer[] fish;
	/// <summary>
	/// Levels guarded by a trapped fishie, to be rescued before the level can be played.
	/// </summary>
	public List<int> mapRescueLevels;
	protected Dictionary<int, MapLevelCont> levels = new Dictionary<int, MapLevelCont>();
	protected bool isShown = true;

	private void Awake ()
	{
		EventManager.Instance.AddListener(this, "WindowEvent");
		EventManager.Instance.AddListener(this, "ValueUpdateEvent");
	}

	private void Start ()
	{
		foreach (MapLevelCont cont in GetComponentsInChildren<MapLevelCont>()) {
			levels[cont.LevelId] = cont;
		}
		updateLevels(false);
		// A Hide sent before the first frame (a new player's tutorial board) is kept.
		show(isShown);
	}

	protected override void HandleEvent (IEvent e)
	{
		if (e is WindowEvent) {
			WindowEvent we = (WindowEvent)e;
			if (we.name.Equals(name) && (we.action.Equals("Show") || we.action.Equals("Hide"))) {
				show(we.action.Equals("Show"));
			}
		}
		else {
			ValueUpdateEvent ve = (ValueUpdateEvent)e;
			if (ve.type == ValueUpdateEvent.MAP || ve.type == ValueUpdateEvent.ALL) {
				updateLevels(true);
			}
		}
	}

	/// <summary>
	/// A level opens once the one before it is completed; the first open level not yet completed is
	/// the active one.
	/// </summary>
	protected void updateLevels (bool animate)
	{
		foreach (Constants.Level l in Constants.getLEVELSList()) {
			MapLevelCont cont;
			if (levels.TryGetValue(l.id, out cont)) {
				bool unlocked = l.previousLevelId == 0 || GameManager.Instance.IsLevelCompleted(l.previousLevelId);
				bool active = unlocked && !GameManager.Instance.IsLevelCompleted(l.id);
				cont.Init(GameManager.Instance.GetLevel(l.id).stars, unlocked, active, gameObject, "levelSelected", animate, isMapRescue(l.id));
			}
		}
	}

	protected bool isMapRescue (int levelId)
	{
		return mapRescueLevels.Contains(levelId) && !GameManager.Instance.IsMapRescueDone(levelId);
	}

	/// <summary>
	/// The hidden map stays active off screen, so its fish generators count the time away.
	/// </summary>
	protected void show (bool val)
	{
		isShown = val;
		Utils.ObjectOnscreen(gameObject, val);
		foreach (MapLevelCont cont in levels.Values) {
			if (val) {cont.Show();} else {cont.Hide();}
		}
		foreach (FishSectionInitializer f in fish) {f.Enabled = val;}
	}

	/// <summary>
	/// Click of an open level's marker (a rescue marker's click comes through its MapLevelCont): a
	/// fishie still to rescue, a level of the next locked section, or a level to play.
	/// </summary>
	public void levelSelected (tk2dUIItem item)
	{
		int levelId = item.GetComponent<MapLevelScript>().LevelId;
		Constants.Section locked = GameManager.Instance.GetNextSectionToUnlock();
		AudioMgr.Instance.PlaySound("gui_button");
		if (isMapRescue(levelId)) {
			EventManager.Instance.QueueEvent(new WindowEvent("MapRescueWindow", "Show", GameManager.Instance.MapRescueRewardType,
				GameManager.Instance.MapRescueRewardParam, GameUtils.GetMapRescueMatchableByLevel(levelId), levelId));
		}
		else if (locked != null && locked.id == GameUtils.GetLevel(levelId).sectionId) {
			EventManager.Instance.QueueEvent(new WindowEvent("UnlockWindow", "Show"));
		}
		else {
			GUIUtils.ShowSelectLevel(levelId, true, false, false);
		}
	}
}
