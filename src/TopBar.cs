using UnityEngine;

/// <summary>
/// The lives and coins bar of the map ("LivesCoinsBar", slid in and out by its SidePanelScript):
/// a TopBarLife per life, the number of lives, the coins and the clock to the next life, all from
/// GameManager. It refreshes on the LIVES, COINS and ALL updates, and the clock each second;
/// reading GameManager.Lives gives back the lives regenerated meanwhile and queues a LIVES update.
/// </summary>
public class TopBar : SafeEventListener
{
	public TopBarLife[] lives;
	public tk2dTextMesh livesText;
	public tk2dTextMesh coinsText;
	public tk2dTextMesh timeText;
	public ProgressBarScript nextLifeBar;
	protected float nextTick;

	private void Awake ()
	{
		EventManager.Instance.AddListener(this, "ValueUpdateEvent");
		nextLifeBar.ValueMax = GameUtils.GetLIVES_UPDATE_TIME();
	}

	private void Start ()
	{
		coinsText.Text = Utils.FormatNumber(GameManager.Instance.Coins);
		updateLives(false);
	}

	protected override void HandleEvent (IEvent e)
	{
		ValueUpdateEvent ve = (ValueUpdateEvent)e;
		if (ve.type == ValueUpdateEvent.COINS || ve.type == ValueUpdateEvent.ALL) {
			AnimateTextNumber.Start(coinsText, GameManager.Instance.Coins, 0.5f);
		}
		if (ve.type == ValueUpdateEvent.LIVES || ve.type == ValueUpdateEvent.ALL) {
			updateLives(true);
		}
	}

	private void Update ()
	{
		if (Time.time >= nextTick) {
			nextTick = Time.time + 1;
			updateClock(GameManager.Instance.Lives);
		}
	}

	protected void updateLives (bool animate)
	{
		int count = GameManager.Instance.Lives;
		livesText.Text = Sprintf.s("%d", count);
		for (int i = 0; i < lives.Length; i++) {
			if (i < count) {lives[i].Show(animate);} else {lives[i].Hide(animate);}
		}
		updateClock(count);
	}

	/// <summary>
	/// Below the maximum the next life comes LIVES_UPDATE_TIME after LastLifeTime.
	/// </summary>
	protected void updateClock (int count)
	{
		int left = GameManager.Instance.LastLifeTime + GameUtils.GetLIVES_UPDATE_TIME() - Utils.GetUnixTimestamp();
		bool full = count >= GameUtils.GetMAX_LIVES();
		timeText.Text = full ? T._("Full") : Utils.FormatTimeLeftMS(left);
		nextLifeBar.Value = full ? nextLifeBar.ValueMax : nextLifeBar.ValueMax - left;
	}
}
