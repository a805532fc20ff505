/*
 * Shows a granted reward. ShowReward applies coins, lives or one powerup to GameManager, places
 * the matching big icon under rewardParent and animates rewardCont. Hide stops those animations
 * and clears the icon.
 */
using UnityEngine;

public class RewardContScript : SafeEventListener
{
	public GameObject rewardCont;
	public GameObject rewardParent;
	
	public GameObject rewardAmountCont;
	public tk2dTextMesh rewardAmountText;
	
	public void Hide()
	{
		// Both the queue and the tween are stopped so no pending scale animation keeps running on
		// the hidden container.
		pQueue.Stop(rewardCont);
		pTween.Stop(rewardCont);
		Utils.ObjectActive(rewardCont, false);
		
		Utils.DestroyChildren(rewardParent);
	}
	
	public void ShowReward(int rewardType, int rewardParam, bool oneTimeAnimate = false)
	{
		AudioMgr.Instance.PlaySound("got_reward");	
		Utils.ObjectActive(rewardCont, true);
		rewardCont.transform.localScale = Vector3.one;
		
		// For powerups rewardParam is the powerup id, so the count label appears only for other
		// types with more than one; e.g. 50 coins shows "50".
		if (rewardParam > 1 && rewardType != Constants.REWARD_POWERUPS) {
			Utils.ObjectActive(rewardAmountCont, true);
			rewardAmountText.Text = Sprintf.s("%d", rewardParam);
		}
		else {
			Utils.ObjectActive(rewardAmountCont, false);
		}
		
		GameObject gui = null;
		
		if (rewardType == Constants.REWARD_COINS) {
			gui = Instantiate(Resources.Load("PowerupBigCoins")) as GameObject;
			GameManager.Instance.Coins += rewardParam;
			AudioMgr.Instance.PlaySound("gui_coins");
			
			EventManager.Instance.QueueEvent(new ValueUpdateEvent(ValueUpdateEvent.COINS));
		}
		else if (rewardType == Constants.REWARD_LIVES) {
			gui = Instantiate(Resources.Load("PowerupBigLives")) as GameObject;
			// Lives are added one at a time and capped: with 3 lives, a maximum of 5 and
			// rewardParam 4, the player ends at 5.
			for (int i = 0; i < rewardParam; i++) {
				if (GameManager.Instance.Lives < GameUtils.GetMAX_LIVES()) {
					GameManager.Instance.Lives++;
				}
			}
			
			EventManager.Instance.QueueEvent(new ValueUpdateEvent(ValueUpdateEvent.LIVES));
		}
		else if (rewardType == Constants.REWARD_POWERUPS) {
			gui = Instantiate(Resources.Load(GameUtils.GetBigPowerup(rewardParam))) as GameObject;
			// The owned count rises by one only when the id matches a known powerup; an unlisted
			// reward type creates no icon and grants nothing.
			if (GameUtils.GetPowerup(rewardParam) != null) {
				PowerupData pd = GameManager.Instance.GetPowerup(rewardParam);
				pd.amount += 1;
				GameManager.Instance.UpdatePowerup(pd);
			}
		}
		
		if (gui != null) {
			float scale = 1.6f;
			gui.transform.parent = rewardParent.transform;
			gui.transform.localScale = new Vector3(scale, scale, scale);
			gui.transform.localPosition = Vector3.zero;
			gui.transform.localRotation = Quaternion.identity;
		}
		
		// Starting from zero scale lets the first tween grow the container in.
		rewardCont.transform.localScale = new Vector3(0, 0, 0);
		
		if (oneTimeAnimate) {
			float time = 0.4f;
			float pulseTime = 0.6f;
			
			pQueue queue = pQueue.AddQueue(rewardCont, false);
			// One-shot: grows to 1.1 in 0.4 s, settles to 1, swells back to 1.1, then shrinks to
			// 0. This takes about 2 s in all and ends invisible.
			queue.AddTween(rewardCont, pTweenParams.BuildF(0, 1.1f, time, pEasing.EaseType.easeOutBounce5Small, "ptuLocalScale"), time);
			queue.AddTween(rewardCont, pTweenParams.BuildF(1.1f, 1f, pulseTime, pEasing.EaseType.easeInOutSine, "ptuLocalScale"), pulseTime);
			queue.AddTween(rewardCont, pTweenParams.BuildF(1, 1.1f, pulseTime, pEasing.EaseType.easeInOutSine, "ptuLocalScale"), pulseTime);
			queue.AddTween(rewardCont, pTweenParams.BuildF(1.1f, 0, time, pEasing.EaseType.easeInOutSine, "ptuLocalScale"), 0);
		}
		else {
			float time = 0.4f;
			float animTime = 1.0f;
			
			pTween.AddTween(rewardCont, pTweenParams.BuildF(0, 1.05f, time, pEasing.EaseType.easeOutBounce5Small, "ptuLocalScale"));
			// After the 0.4 s grow, a queue pulses the scale between 1.05 and 0.95, one second per
			// step.
			ThreadsafeTimer.Instance.Later(time, (o)=>{
				pQueue queue = pQueue.AddQueue(rewardCont, true);
				queue.AddTween(rewardCont, pTweenParams.BuildF(1.05f, 0.95f, animTime, pEasing.EaseType.easeInOutSine, "ptuLocalScale"), animTime);
				queue.AddTween(rewardCont, pTweenParams.BuildF(0.95f, 1.05f, animTime, pEasing.EaseType.easeInOutSine, "ptuLocalScale"), animTime);
			});
		}
	}
}
