using UnityEngine;

/// <summary>
/// Shown by the board when the moves run out ("OutOfTurns", obj: the board's goals). It shows what
/// is still missing and offers five more moves, the prize wheel's extra moves ("AddWheelMoves" from
/// the wheel) or giving up, which loses the level.
/// </summary>
public class OutOfTurnsWindow : SafeEventListener
{
	public tk2dTextMesh titleText;
	public tk2dTextMesh addMovesText;
	public tk2dTextMesh addMovesCost;
	public tk2dTextMesh giveUpText;
	public VictoryConditionsScript victoryConditions;
	public WheelButton wheelButton;

	private int levelId;

	void Awake()
	{
		titleText.Text = T._("Out of moves!");
		addMovesText.Text = GameUtils.GetPowerupName(Constants.POWERUP_TURNS5);
		addMovesCost.Text = Sprintf.s("%d", GameUtils.GetPowerup(Constants.POWERUP_TURNS5).cost);
		giveUpText.Text = T._("Give Up");

		EventManager.Instance.AddListener(this, "WindowEvent");
	}

	protected override void HandleEvent(IEvent e)
	{
		WindowEvent we = (WindowEvent) e;
		if (!we.name.Equals(name)) {
			return;
		}
		if (we.action.Equals("Show")) {
			GameBoard.VictoryConditions goals = (GameBoard.VictoryConditions) we.obj;
			levelId = goals.level.id;
			victoryConditions.Init(goals.level);
			victoryConditions.UpdateAll(goals);
			// From here the wheel opens with its extra-moves prize.
			wheelButton.Show(true);

			GUIUtils.HideBoardUI();
			EventManager.Instance.QueueEvent(new WindowEvent("LivesCoinsBar", "Show", 0, 0, 0, 0));
		}
		else if (we.action.Equals("AddWheelMoves")) {
			close();
			EventManager.Instance.QueueEvent(new BoardEvent("OutOfTurnsAdd2"));
		}
	}

	/// <summary>
	/// Spends an owned +5 moves, or buys one for coins as the powerup shop does, through the powerup
	/// bar, which tells the server and gives the board the moves. With too few coins the coin shop
	/// opens, and a purchase there buys the moves.
	/// </summary>
	public void AddMoves()
	{
		Constants.PowerupItem powerup = GameUtils.GetPowerup(Constants.POWERUP_TURNS5);
		PowerupData owned = GameManager.Instance.GetPowerup(Constants.POWERUP_TURNS5);
		if (owned.amount == 0) {
			if (GameManager.Instance.Coins < powerup.cost) {
				EventManager.Instance.QueueEvent(new WindowEvent("BuyCoinsWindow", "Show", "out_of_moves", delegate(object obj) {
					if (GameManager.Instance.Coins >= powerup.cost) {
						AddMoves();
					}
				}));
				return;
			}
			ActionData action = new ActionData();
			action.action = Constants.ACTION_POWERUP_BOUGHT;
			action.intParam1 = powerup.id;
			ConnectionManager.Instance.QueueAction(action);

			owned.amount += powerup.buyAmount;
			GameManager.Instance.UpdatePowerup(owned);
			GameManager.Instance.Coins -= powerup.cost;
			AudioMgr.Instance.PlaySound("gui_coins", 1);
			AnalyticsManager.Instance.CoinsSpent(Sprintf.s("powerup%d", powerup.id), powerup.cost);
			AnalyticsManager.Instance.PowerupBought(powerup.nameInternal, GameUtils.ActiveGameId);
			EventManager.Instance.QueueEvent(new ValueUpdateEvent(ValueUpdateEvent.COINS));
		}
		close();
		EventManager.Instance.QueueEvent(new WindowEvent("PowerupsListBar", "Call", powerup.id));
	}

	public void GiveUp()
	{
		wheelButton.Hide();
		EventManager.Instance.QueueEvent(new BoardEvent("OutOfTurnsQuit"));
		EventManager.Instance.QueueEvent(new WindowEvent(name, "Hide"));
		GUIUtils.RemoveBoardRetryLevel(levelId);
		GameManager.Instance.Challenge.LifeLost();
	}

	void close()
	{
		wheelButton.Hide();
		EventManager.Instance.QueueEvent(new WindowEvent(name, "Hide"));
		GUIUtils.ShowBoardUI();
		GUIUtils.HideMapUI(true);
	}
}
