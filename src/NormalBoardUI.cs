using UnityEngine;

/// <summary>
/// The in-level HUD: goals, moves left, the star bar and the powerups list (set up with the level),
/// and the world points the board flies pieces, turn triggers and the final splash to.
/// </summary>
public class NormalBoardUI : MonoBehaviour {

	public VictoryConditionsScript victoryConditions;
	public tk2dTextMesh turnsText;
	public tk2dUIProgressBar starsBar;
	// Lit in turn as the score passes each star.
	public GameObject[] stars = new GameObject[0];
	public GameObject finalSplashCont;
	public GameObject powerupCont;
	public PowerupsListScript powerupsList;
	// Distance of the control point that bends a flight path.
	public float collectAnimationEffectDiff = 200f;

	public void Init(Constants.Level level) {
		victoryConditions.Init(level);
		powerupsList.Init(level.id);
		UpdateStars(0f, false);
	}

	public void UpdateAll(GameBoard.VictoryConditions conditions, bool animate) {
		victoryConditions.UpdateAll(conditions);
		if(!animate) {
			foreach(GameBoard.VictoryConditionCollectParam param in conditions.collect) {
				NormalBoardUIConditionCollect item = GetCollectItemsScript(param.id, param.type);
				if(item != null) item.UpdateValueDirect(param.max - param.current);
			}
		}
	}

	public void UpdateTurns(int turnsLeft, bool hasEnded) {
		turnsText.Text = Sprintf.s("%d", Mathf.Max(0, turnsLeft));
	}

	public void UpdateStars(float stars0to3, bool animate) {
		starsBar.Value = Mathf.Clamp01(stars0to3 / 3f);
		for(int i = 0; i < stars.Length; ++i) {
			Utils.ObjectActive(stars[i], stars0to3 >= i + 1);
		}
	}

	public void AnimateTurns() {
		pTween.AddTween(turnsText.gameObject, pTweenParams.BuildF(1.3f, 1f, 0.3f, pEasing.EaseType.easeOutSine, pTweenType.ptuLocalScale));
	}

	public NormalBoardUIConditionCollect GetCollectItemsScript(int id, int type) {
		return victoryConditions.GetCollectItemsScript(id, type);
	}

	public Vector3 GetTurnsPosition() {
		return turnsText.transform.position;
	}

	/// <summary>
	/// The settings button's click; the board opens the window only during play.
	/// </summary>
	public void ShowSettings() {
		EventManager.Instance.QueueEvent(new BoardEvent("ShowSettings"));
	}

	public Vector3 GetFinalSplashPosition() {
		return finalSplashCont.transform.position;
	}
}
