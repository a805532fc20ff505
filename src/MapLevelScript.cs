/*
 * Draws one level marker. Init spawns a turtle animation under mainCont, rotated 180 degrees plus
 * the given angle, sets the level name, star sprites and click routing, and picks the turtle
 * animation from lock state, stars and crown. Change stores new unlocked, active and star values
 * and always refreshes the selection effect and stars. It replays the turtle only when something
 * differs, and tweens text, stars and tint when a level goes from locked to unlocked. The
 * selection effect is created when a level is active and unlocked, and removed once it becomes
 * inactive.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class MapLevelScript : MonoBehaviour
{
	public GameObject mainCont;
	public tk2dSprite[] star1Sprites, star2Sprites, star3Sprites, allStarSprites;
	public tk2dTextMesh levelText;
	public tk2dUIItem uiItem;
	public tk2dUITweenItem uiTween;
	protected pAnimator turtle;
	private bool isUnlocked;
	private int levelId, stars;
	private bool isActive;
	private GameObject activeObj;
	/// <summary>
	/// The tints are stored as Vector3 so Change can tween between them and ptuTurtleColor can
	/// apply the result.
	/// </summary>
	private Vector3 turtleUnlocked = new Vector3(1, 1, 1), turtleLocked = new Vector3(0.55f, 0.37f, 1);
	public int LevelId {get {return levelId;} private set {levelId = value;}}
	
	public void Init (int levelId, bool isUnlocked, bool isActive, int stars, float rotation, GameObject target, string clickMethod)
	{
		this.levelId = levelId;
		this.stars = stars;
		this.isActive = isActive;
		this.isUnlocked = isUnlocked;
		
		// Shows "??" when no level data exists for the id.
		levelText.Text = GameUtils.GetLevel(levelId) != null ? GameUtils.GetLevel(levelId).name : "??";
		uiItem.sendMessageTarget = target;
		uiItem.SendMessageOnClickMethodName = clickMethod;

		updateStars();

		GameObject go = Instantiate(Resources.Load("MapTurtle")) as GameObject;
		go.transform.parent = mainCont.transform;
		go.transform.localPosition = new Vector3(0, 0, 0);
		go.transform.localRotation = Quaternion.identity;
		turtle = go.GetComponent<pAnimator>();

		mainCont.transform.localRotation = Quaternion.Euler(0, 0, 180 + rotation);

		turtle.Play(getTurtleSprite(isUnlocked, stars), isUnlocked ? 0.0f : 0, true);

		setActiveState();
		setTurtleColor(isUnlocked);
	}

	protected void setTurtleColor (bool isUnlocked)
	{
		if (isUnlocked) {
			turtle.SetColor(new Color(turtleUnlocked.x, turtleUnlocked.y, turtleUnlocked.z, 1));
		} else {
			turtle.SetColor(new Color(turtleLocked.x, turtleLocked.y, turtleLocked.z, 1));
		}
	}

	private string getCrown ()
	{
		List<FriendDataScore> list = GameManager.Instance.GetSortedLevelFriendsIncludingPlayer(levelId, false);
		// A crown needs at least one other entry in the list with the player ranked first, so a
		// player alone gets none.
		if (list.Count > 1 && list[0].userId == GameManager.Instance.UserId) {
			return "Crown";
		}
		return string.Empty;
	}

	public void Show ()
	{
		turtle.Enabled = true;
		if (turtle.IsPaused()) {turtle.Resume();}
	}
	
	public void Hide ()
	{
		if (turtle.IsPlaying()) {turtle.Pause();}
		turtle.Enabled = false;
	}

	private string getTurtleSprite (bool isUnlocked, int stars)
	{
		if (!isUnlocked) {
			return "Locked";
		}
		// Unlocked levels with any count other than 2 or 3, including 0, use the Star1 animation.
		if (stars == 3) {
			return "Star3" + getCrown();
		}
		if (stars == 2) {
			return "Star2" + getCrown();
		}
		return "Star1" + getCrown();
	}

	/// <summary>
	/// Counts outside 1 to 3 return an empty list, so every star stays hidden.
	/// </summary>
	protected List<tk2dSprite> getStarSprites (int stars)
	{
		List<tk2dSprite> list = new List<tk2dSprite>();
		if (stars == 1){
			list = new List<tk2dSprite>(star1Sprites);
		} else if (stars == 2){
			list = new List<tk2dSprite>(star2Sprites);
		} else if (stars == 3){
			list = new List<tk2dSprite>(star3Sprites);
		}
		return list;
	}

	protected void updateStars ()
	{
		foreach (tk2dSprite sprite in allStarSprites) {sprite.Enabled = false;}
		foreach (tk2dSprite sprite in getStarSprites(stars)) {sprite.Enabled = true;}
		levelText.Enabled = isUnlocked;
		// Locked levels hide their text and cannot be clicked or tweened.
		uiItem.enabled = uiTween.enabled = isUnlocked;
	}

	protected void setActiveState ()
	{
		if (isActive && activeObj == null && isUnlocked) {
			Utils.DebugLog("Level %d active", levelId);
			activeObj = Instantiate(Resources.Load("LevelSelectedEffect")) as GameObject;
			activeObj.transform.parent = mainCont.transform;
			activeObj.transform.localPosition = new Vector3(0, 0, 500);
			activeObj.transform.localRotation = Quaternion.identity;
			Utils.DebugLog("actioveObj: %s", activeObj.name);
		}

		if (! isActive && activeObj != null) {
			Utils.DebugLog("Level %d inactivate", levelId);
			// Emission is stopped first so live particles can fade. An unlocked level destroys the
			// effect after a delay of 2, while a locked level destroys it at once.
			foreach (ParticleSystem particle in activeObj.GetComponentsInChildren<ParticleSystem>()) {
				particle.emissionRate = 0;
				particle.enableEmission = false;
			}
			if (isUnlocked) {
				DelayedDestroyScript.AddDestroy(activeObj, 2);
			} 
			else {
				Destroy(activeObj);
			}
			activeObj = null;
		}
	}

	public void Change (bool isUnlocked, bool isActive, int stars, bool animate)
	{
		bool wasUnlocked = this.isUnlocked;
		int wasStars = this.stars;

		// Locked levels are forced to 0 stars, so they show no stars and compare as 0 on the next
		// call.
		if (!isUnlocked) {
			stars = 0;
		}

		this.isUnlocked = isUnlocked;
		this.isActive = isActive;
		this.stars = stars;

		string turtleSprite = getTurtleSprite(isUnlocked, stars);

		// These run before the early return so the effect and stars update even when the turtle
		// animation is unchanged.
		setActiveState();
		updateStars();

		// check to see that nothing has changed
		if (wasUnlocked == isUnlocked && wasStars == stars && turtle.CurrentAnimation.Equals(turtleSprite)) {
			return;
		}

		// now we know something has changed, and we will have to animate
		if (!wasUnlocked && isUnlocked) {
			float animTime = 1f;
			// Plays and samples the locked animation first, so the change to the new animation
			// starts from the locked pose. The crossfade takes 1 when animating and 0 otherwise.
			turtle.Play(getTurtleSprite(false, 0), 0, false);
			turtle.Sample();
			turtle.Play(turtleSprite, animate ? animTime : 0, false);

			if (animate) {
				// The tint starts locked and tweens linearly from turtleLocked to turtleUnlocked
				// over 1 through ptuTurtleColor. The text and the new stars fade from 0 to 1 alpha
				// over the same time.
				setTurtleColor(false);
				pTween.AddTween(levelText.gameObject, pTweenParams.BuildF(0, 1, animTime, pEasing.EaseType.easeInSine, "ptuTextAlpha", null, false));
				foreach (tk2dSprite sprite in getStarSprites(stars)) {
					pTween.AddTween(sprite.gameObject, pTweenParams.BuildF(0, 1, animTime, pEasing.EaseType.easeInSine, "ptuSpriteAlpha", null, false));
				}
				pTween.AddTween(gameObject, pTweenParams.Build3(turtleLocked, turtleUnlocked, animTime, pEasing.EaseType.linear, "ptuTurtleColor", null, false));
			} else {
				setTurtleColor(isUnlocked);
			}
		} else {
			// Any other change, such as a new star count or a crown, crossfades over 0.2 and sets
			// the tint directly.
			turtle.Play(turtleSprite, 0.2f, false);
			setTurtleColor(isUnlocked);
		}
	}

	/// <summary>
	/// Receives each tweened tint value by name from the pTween added in Change, with alpha kept at
	/// 1.
	/// </summary>
	protected void ptuTurtleColor (Vector3 col)
	{
		turtle.SetColor(new Color(col.x, col.y, col.z, 1));
	}
}
