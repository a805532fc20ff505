using UnityEngine;

/// <summary>
/// A short notice over the board ("FinalSplash", "NoTurnsPossibleShuffling"): on "Show" its text
/// appears for showTime seconds, then it hides and sends the board boardEvent if it has one (the
/// final splash starts the splash with "InitFinalSplash"; the shuffle goes on by itself).
/// </summary>
public class BoardNoticeWindow : SidePanelCustomScript
{
	public tk2dTextMesh text;
	public string message = string.Empty;
	public float showTime = 1.5f;
	public string boardEvent = string.Empty;

	void Start()
	{
		text.Text = T._(message);
		Utils.ObjectActive(text.gameObject, isShown);
	}

	protected override void onShow(bool animate)
	{
		Utils.ObjectActive(text.gameObject, true);
		ThreadsafeTimer.Add(gameObject).Later(showTime, delegate(object obj) {
			Hide();
			if (boardEvent.Length > 0) {
				EventManager.Instance.QueueEvent(new BoardEvent(boardEvent));
			}
		});
	}

	protected override void onHide(bool animate)
	{
		Utils.ObjectActive(text.gameObject, false);
	}
}
