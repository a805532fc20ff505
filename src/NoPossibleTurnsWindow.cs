/*
 * Handles a board with no possible moves. A Show event's category picks one of three layouts:
 * "Anemones" offers to add an anemone, and "Bubbles" offers to return a lost bubble. Both of those
 * also show Give Up. Any other category offers only Retry, with the content moved down. Paying
 * deducts UNSTUCK_LEVEL_COINS locally and reports it to the server. It then hides the window and
 * sends the board event 0.2 seconds later. Without enough coins BuyCoinsWindow opens, and its
 * callback repeats the chosen purchase through addCallback.
 */
using UnityEngine;
 
public class NoPossibleTurnsWindow : SafeEventListener
{
	public tk2dTextMesh descriptionText;
 
	public GameObject retryButton;
	public tk2dTextMesh retryText;
	public GameObject giveUpButton;
	public tk2dTextMesh giveUpText;
	public GameObject anemonesButton;
	public tk2dTextMesh anemonesText;
	public GameObject bubblesButton;
	public tk2dTextMesh bubblesText;
 
	public GameObject mainCont;
 
	public tk2dTextMesh[] unstuckTexts;
 
	/// <summary>
	/// Remembers whether AddAnemone or AddBubble started the purchase, so the BuyCoinsWindow
	/// callback repeats the same one.
	/// </summary>
	protected System.Action addCallback;
 
	/// <summary>
	/// Set from the Show event's first integer parameter and used by Retry.
	/// </summary>
	private int levelId;
 
	private void Awake()
	{
		anemonesText.Text = T._("Add");
		bubblesText.Text = T._("Return");
 
		retryText.Text = T._("Retry");
		giveUpText.Text = T._("Give Up");
 
		foreach(tk2dTextMesh tm in unstuckTexts)
		{
			tm.Text = Sprintf.s("%d", Constants.UNSTUCK_LEVEL_COINS);
		}
 
		EventManager.Instance.AddListener(this, "WindowEvent");
	}
 
	public void Retry()
	{
		EventManager.Instance.QueueEvent(new BoardEvent("NoPossibleTurnsQuit"));
		EventManager.Instance.QueueEvent(new WindowEvent("NoPossibleTurns", "Hide", 0, 0, 0, 0));
 
		GUIUtils.RemoveBoardRetryLevel(levelId);
 
		LevelData levelData = GameManager.Instance.GetLevel(levelId);
		// Both achievements track the level's try count against targets of 5 and 10.
		AchievementsMgr.Instance.SetAchievementProgress("retry_5", levelData.tries, 5);
		AchievementsMgr.Instance.SetAchievementProgress("retry_10", levelData.tries, 10);
 
		GameManager.Instance.Challenge.LifeLost();
	}
 
	public void AddAnemone()
	{
		addCallback = AddAnemone;
		addUnstuck("unstuck_level_anemones", "AddAnemone");
	}
 
	public void AddBubble()
	{
		addCallback = AddBubble;
		addUnstuck("unstuck_level_bubbles", "AddBubble");
	}
 
	protected void addUnstuck(string analyticsType, string boardEvent)
	{
		// A balance exactly equal to the cost is enough.
		if(GameManager.Instance.Coins >= Constants.UNSTUCK_LEVEL_COINS)
		{
			ActionData action = new ActionData();
			action.action = Constants.ACTION_UNSTUCK_LEVEL_COINS;
			ConnectionManager.Instance.QueueAction(action);
 
			GameManager.Instance.Coins -= Constants.UNSTUCK_LEVEL_COINS;
			AnalyticsManager.Instance.CoinsSpent(analyticsType, Constants.UNSTUCK_LEVEL_COINS);
			AudioMgr.Instance.PlaySound("gui_coins");
 
			EventManager.Instance.QueueEvent (new ValueUpdateEvent (ValueUpdateEvent.COINS));
 
			AudioMgr.Instance.PlayLevel();
 
			EventManager.Instance.QueueEvent(new WindowEvent("NoPossibleTurns", "Hide", 0, 0, 0, 0));
			// The board event follows the Hide event by 0.2 seconds rather than being queued
			// together with it.
			ThreadsafeTimer.Instance.Later(0.2f, delegate(object obj){
				EventManager.Instance.QueueEvent(new BoardEvent(boardEvent));
			});
			// Restores the board UI that HandleEvent hid on Show; Retry does not call it.
			removeContent();
		}
		else
		{
			EventManager.Instance.QueueEvent(new WindowEvent("BuyCoinsWindow", "Show", analyticsType, delegate(object obj){
				// The balance is checked again after BuyCoinsWindow; if it is still short, nothing
				// happens and this window stays open.
				if(GameManager.Instance.Coins >= Constants.UNSTUCK_LEVEL_COINS)
				{
					addCallback();
				}
			}));
		}
	}
 
	protected void initCont(string type, int param)
	{
		// All four buttons are hidden and mainCont is reset to the origin, so each Show starts
		// from the same layout.
		Utils.ObjectActive(anemonesButton, false);
		Utils.ObjectActive(bubblesButton, false);
		Utils.ObjectActive(retryButton, false);
		Utils.ObjectActive(giveUpButton, false);
		mainCont.transform.localPosition = new Vector3(0, 0, 0);
		if(type.Equals("Anemones"))
		{
			// For anemones, param is the number still needed, shown highlighted in the text.
			descriptionText.Text = Sprintf.s(T._("You've run out of ^%dAnemones^%d and you still need ^%d%d^%d more! Add an Anemone to the board so they can multiply?"), Constants.TEXT_COLOR_HIGHLIGHT, Constants.TEXT_COLOR_NORMAL, Constants.TEXT_COLOR_HIGHLIGHT, param, Constants.TEXT_COLOR_NORMAL);
 
			Utils.ObjectActive(anemonesButton, true);
			Utils.ObjectActive(giveUpButton, true);
		}
		else if(type.Equals("Bubbles"))
		{
			descriptionText.Text = Sprintf.s(T._("You've lost a ^%dBubble^%d that you need in order to finish the level! Do you want it back?"), Constants.TEXT_COLOR_HIGHLIGHT, Constants.TEXT_COLOR_NORMAL);
			
			Utils.ObjectActive(bubblesButton, true);
			Utils.ObjectActive(giveUpButton, true);
		}
		else
		{
			descriptionText.Text = T._("Oops, there aren't enough Fishies to make a match.");
			
			// Only the retry layout shifts the content down by 120.
			mainCont.transform.localPosition = new Vector3(0, -120, 0);
			Utils.ObjectActive(retryButton, true);
		}
	}
 
	private void removeContent()
	{
		GUIUtils.ShowBoardUI();
		GUIUtils.HideMapUI(true);
	}
 
	protected override void HandleEvent(IEvent e)
	{
		WindowEvent we = (WindowEvent) e;
		
		if(we.name.Equals(name) && we.action.Equals("Show"))
		{
			// Here category picks the layout and param2 is the count; the level id comes from
			// param.
			initCont(we.category, we.param2);
			levelId = we.param;
			
			GUIUtils.HideBoardUI();
			EventManager.Instance.QueueEvent(new WindowEvent("LivesCoinsBar", "Show", 0, 0, 0, 0));
			
			// Music stops and the "lose" sound plays each time the window is shown.
			AudioMgr.Instance.StopMusic(true);
			AudioMgr.Instance.PlayMusicSound("lose");
		}
	}
}
