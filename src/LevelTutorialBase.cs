/// <summary>
/// Base for per-level tutorial scripts. Init stores the board, the data and the id, then calls
/// onInit, and every virtual hook does nothing by default.
/// </summary>
public class LevelTutorialBase
{
	protected GameBoard board;
	protected LevelTutorialData tutorial;
	protected int tutorialId;
	
	public void Init(GameBoard board, LevelTutorialData tutorial, int tutorialId)
	{
		this.board = board;
		this.tutorial = tutorial;
		this.tutorialId = tutorialId;
		onInit();
	}
	protected virtual void onInit() {}
	public virtual void OnPowerupAdded(int powerupId) {}
	public virtual void OnPowerupSelected(int powerupId) {}
	public virtual void OnPowerupSelectionChanged(int x, int y) {}
	public virtual void OnPostShuffle() {}
}
