/*
 * Drives a board object's animations by clip names built from prefix plus a state or clip name.
 * Only in the Default state does Update run a countdown; when it expires, a random Idle clip plays
 * with Default queued behind it. Drop, Hit, InitState and CustomAnimation switch clip and state.
 * Select and Deselect show or hide an optional selected sprite.
 */
using UnityEngine;

public class GenericObjectScript : MainObjectScript {
public  enum AnimState : int
{
	Default,
	Fall,
	Drop,
	Move,
	Matched,
	Custom,
}

protected AnimState state;
public pAnimator animator = null;
protected float timeToNextIdle;
protected float IDLE_TIME_FROM = 3f;
protected float IDLE_TIME_TO = 5f;
/// <summary>
/// Overwritten by getNumIdle with the count of Idle1 to Idle4 clips found under the current prefix.
/// </summary>
protected int NUM_IDLE = 4;
protected float crossfadeNormal = 0.2f;
protected float crossfadeIdle = 0.3f;
public tk2dBaseSprite selectedSprite;
protected string prefix = string.Empty;

protected override void onInit() {
	animator.Init();
	getNumIdle();
}

private void Start() {
	if (selectedSprite != null) {
		selectedSprite.transform.localPosition = new Vector3(selectedSprite.transform.localPosition.x, selectedSprite.transform.localPosition.y, 1000);
	}
	getNumIdle();
	Deselect();
	// Only a script still in Default when Start runs gets the looping Default clip and an idle
	// timer; a state set before Start is left alone.
	if (state == AnimState.Default) {
		state = AnimState.Default;
		animator.Play(prefix + "Default", 0, true);
		initTimeToNextIdle();
	}
}
public void SetAlpha(float val) {
	animator.SetAlpha(val);
}
protected void getNumIdle() {
	int count = 0;
	for (int i = 1; i <= 4; i++) {
		if (animator.Contains(prefix + "Idle" + i)) {
			count++;
		}
	}
	this.NUM_IDLE = count;
}

private void Update() {
	if (state == AnimState.Default) {
		timeToNextIdle -= Time.deltaTime;
		// With no idle clips, NUM_IDLE is 0, so the timer keeps running below zero and nothing
		// plays.
		if (timeToNextIdle < 0 && NUM_IDLE > 0) {
			animator.Play(prefix + "Idle" + Utils.GetRandomInt(1, NUM_IDLE + 1), crossfadeIdle, false);
			timeToNextIdle = Utils.GetRandomFloat(IDLE_TIME_FROM, IDLE_TIME_TO);
			animator.PlayQueued(prefix + "Default", crossfadeIdle, false);
		}
	}
	onUpdate();
}
/// <summary>
/// Idle clips are recounted because their names depend on the prefix.
/// </summary>
public void SetPrefix(string prefix) {
	Utils.DebugLog("Setting prefix: %s", prefix);
	this.prefix = prefix;
	getNumIdle();
}
public void Select() {
	Utils.DebugLog("GenericSelect");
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
public void Drop() {
	if(state == AnimState.Fall) {
		animator.Play(prefix + "Drop", 0, false);
		animator.PlayQueued(prefix + "Default", 0, true);
		state = AnimState.Default;
		initTimeToNextIdle();	
	}
}
/// <summary>
/// Replays only on a change of state unless force is set. Fall has no clip of its own and plays
/// Default, and Drop later moves it back to the Default state.
/// </summary>
public void InitState(AnimState state, bool force = false) {
	if (this.state != state || force) {
		this.state = state;
		float crossfade = crossfadeNormal;
		string nameState = state.ToString();
		if (state == AnimState.Fall) {
			nameState = "Default";
		}
		animator.Play(prefix + nameState, crossfade, false);
		initTimeToNextIdle();
	}
}
public void CustomAnimation(string name, bool defaultAfter = false) {
	state = AnimState.Custom;
	animator.Play(prefix + name, 0, false);
	if (defaultAfter) {
		// force makes Default replay even if the state is already Default when the queued callback
		// runs.
		animator.QueueCallback(() => {
			InitState(AnimState.Default, true);
		});
	}
	
}
public void CustomEnd() {
	InitState(AnimState.Default);
}
public void Hit() {
	animator.Play(prefix + "Hit", 0, false);
	animator.PlayQueued(prefix + "Default", 0.3f, true);
	state = AnimState.Default;
	initTimeToNextIdle();
}
protected void initTimeToNextIdle() {
	timeToNextIdle = Utils.GetRandomFloat(IDLE_TIME_FROM, IDLE_TIME_TO);
}
public void Static() {
	animator.Sample();
	animator.Pause();
}
}
