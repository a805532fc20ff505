/// <summary>
/// Guides the player through one free powerup use in steps. onInit enables the script and grants
/// the powerup through GameManager. Selecting a powerup shows customTurns[0] and points at
/// effectHexes[1]. Aiming at that hex shows customTurns[1] and sets showLast. The next post-shuffle
/// then disables the script, shows customTurns[2], advances the turn index and marks the tutorial
/// done. IsPowerupFree is true only for the matching id while enabled, and after the final step
/// every handler returns at once.
/// </summary>
public class TutorialScriptPowerup : LevelTutorialBase {
    protected bool showLast;
    protected bool isEnabled;
    protected int powerupId;

    public TutorialScriptPowerup(int powerupId) {
        this.powerupId = powerupId;
    }

    public bool IsPowerupFree(int powerupId) {
        return (this.powerupId == powerupId && this.isEnabled);
    }

    protected override void onInit() {
        showLast = false;
        isEnabled = true;
        GameManager.Instance.InitInitialPowerup(powerupId);
    }

    public override void OnPowerupSelectionChanged(int x, int y) {
        if (!isEnabled || showLast) {
            return;
        }

        Point pt = Point.From2(tutorial.turns[0].effectHexes[1]);

        if (pt.x == x && pt.y == y) {
            board.HideTutorialTurn();
            board.ShowTutorialTurn(this.tutorial,this.tutorial.customTurns[1]);
            showLast = true;
        }
    }
    public override void OnPowerupAdded(int powerupId) {
        if (!isEnabled)  {
            return;
        }
        board.HideTutorialTurn();
    }

    public override void OnPowerupSelected(int powerupId) {
        if (!isEnabled)  {
            return;
        }
        board.HideTutorialTurn();
        board.ShowTutorialTurn(this.tutorial,this.tutorial.customTurns[0]);
        board.ShowTutorialHand(tutorial.turns[0].effectHexes[1].x,tutorial.turns[0].effectHexes[1].y);
    }

    public override void OnPostShuffle() {
        if (!isEnabled) {
            return;
        }

        if (showLast) {
            Utils.DebugLog("Powerup - set tutorial done");
            isEnabled = false;
            board.HideTutorialTurn();
            board.ShowTutorialTurn(this.tutorial,this.tutorial.customTurns[2]);
            board.IncrementTurnIndex();
            GameManager.Instance.SetTutorialDone(this.tutorialId);
        }
    }
}
