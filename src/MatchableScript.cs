using UnityEngine;

/// <summary>
/// Animation script of a matchable piece, the matchable sibling of GenericObjectScript: state
/// clips through its pAnimator, idle clips while in Default, and the selection, frozen and oil
/// overlays.
/// </summary>
public class MatchableScript : MainObjectScript {
public enum AnimState : int
{
	Default,
	Fall,
	Matched,
	Selected,
	Captured,
}

protected AnimState state;
public pAnimator animator = null;
public tk2dBaseSprite selectedSprite;
// Shown while a PreventRemove cover locks the piece.
public GameObject frozenObject;
// Shown on ink matchables until seaweed cleans them.
public GameObject oilObject;
protected float timeToNextIdle;
protected float IDLE_TIME_FROM = 3f;
protected float IDLE_TIME_TO = 5f;
protected int numIdle;
protected float crossfadeNormal = 0.2f;
protected float crossfadeIdle = 0.3f;

protected override void onInit() {
	animator.Init();
	getNumIdle();
}

private void Start() {
	getNumIdle();
	Deselect();
	if (state == AnimState.Default) {
		animator.Play("Default", 0, true);
		initTimeToNextIdle();
	}
}

/// <summary>
/// Counts the clips Idle1 to Idle4 that exist.
/// </summary>
protected void getNumIdle() {
	numIdle = 0;
	for (int i = 1; i <= 4; i++) {
		if (animator.Contains("Idle" + i)) {
			numIdle++;
		}
	}
}

private void Update() {
	if (state == AnimState.Default) {
		timeToNextIdle -= Time.deltaTime;
		if (timeToNextIdle < 0 && numIdle > 0) {
			animator.Play("Idle" + Utils.GetRandomInt(1, numIdle + 1), crossfadeIdle, false);
			timeToNextIdle = Utils.GetRandomFloat(IDLE_TIME_FROM, IDLE_TIME_TO);
			animator.PlayQueued("Default", crossfadeIdle, false);
		}
	}
	onUpdate();
}

public void SetAlpha(float val) {
	animator.SetAlpha(val);
}
public void Select() {
	updateSelectedSprite(true);
}
public void Deselect() {
	updateSelectedSprite(false);
}
private void updateSelectedSprite(bool isSelected) {
	if (selectedSprite != null) {
		Utils.ObjectActive(selectedSprite.gameObject, isSelected);
	}
}

/// <summary>
/// Has an effect only while falling: the landing clip, then Default.
/// </summary>
public void Drop() {
	if (state == AnimState.Fall) {
		animator.Play("Drop", 0, false);
		animator.PlayQueued("Default", 0, true);
		state = AnimState.Default;
		initTimeToNextIdle();
	}
}

/// <summary>
/// A repeated state does not restart its clip unless force is set; Fall shares the Default clip.
/// </summary>
public void InitState(AnimState state, bool force = false) {
	if (this.state != state || force) {
		this.state = state;
		string nameState = state.ToString();
		if (state == AnimState.Fall) {
			nameState = "Default";
		}
		animator.Play(nameState, crossfadeNormal, false);
		initTimeToNextIdle();
	}
}

/// <summary>
/// The captured-in-net look; it leaves Default, so no idle clip replaces it.
/// </summary>
public void Capture() {
	InitState(AnimState.Captured);
}

public void Static() {
	animator.Sample();
	animator.Pause();
}

public void Freeze() {
	showOverlay(frozenObject, true);
}
public void Unfreeze() {
	showOverlay(frozenObject, false);
}
public void AddOil() {
	showOverlay(oilObject, true);
}
public void ClearOil() {
	showOverlay(oilObject, false);
}
private void showOverlay(GameObject overlay, bool val) {
	if (overlay != null) {
		Utils.ObjectActive(overlay, val);
	}
}

protected void initTimeToNextIdle() {
	timeToNextIdle = Utils.GetRandomFloat(IDLE_TIME_FROM, IDLE_TIME_TO);
}
}
