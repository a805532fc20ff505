/*
 * Runs the rescued-fishie reward window as a two-step dialog driven by one button. On Show it
 * stores the reward type and parameter, matchable id and level id from the event. It restarts the
 * ray rotation, hides the reward and spawns the matchable copy. The first press reveals the reward
 * and shrinks the gift. It also records the level as rescued locally and reports completion to the
 * server. The second press queues Hide, which schedules cleanup after 0.5 seconds.
 */
using UnityEngine;
 
public class MapRescueWindow : SafeEventListener
{
	public tk2dTextMesh titleText;
	public tk2dTextMesh descriptionText;
	public tk2dTextMesh buttonText;
 
	public GameObject raysBg;
	public GameObject matchableCont;
	public GameObject giftCont;
	public RewardContScript rewardCont;
 
	protected int levelId;
	protected int matchableId;
	protected int rewardType;
	protected int rewardParam;
	protected bool wasRewardShown;
	/// <summary>
	/// Holds the cleanup delegate scheduled by the last Hide, so a following Show can pass it to
	/// ThreadsafeTimer.FireAll.
	/// </summary>
	protected System.Action<object> removeLater;
 
 
	private void Awake()
	{
		titleText.Text = T._("Fishie Rescued");
		descriptionText.Text = T._("Thanks for rescuing me! Here's something for you!");

		EventManager.Instance.AddListener(this, "WindowEvent");
	}
 
	protected void initCont()
	{
		float rotTime = 15;
		// Any queue and tween already on raysBg are stopped before a new one is added, so repeated
		// Shows do not stack rotations.
		pQueue.Stop(raysBg);
		pTween.Stop(raysBg, null);
		pQueue queue = pQueue.AddQueue(raysBg, true);
		// One step turns the rays from 0 to 360 degrees over rotTime, 15 seconds, with linear
		// easing.
		queue.AddTween(raysBg, pTweenParams.BuildF(0, 360, rotTime, pEasing.EaseType.linear, "raysRotationZ"), rotTime);
 
		buttonText.Text = T._("Get it!");
 
		rewardCont.Hide();
		// The scale is reset to 1 because showReward tweens giftCont down to 0.
		giftCont.transform.localScale = Vector3.one;
 
		Utils.DestroyChildren(matchableCont);
		float scale = 1.35f;
		GameObject matchable = Instantiate(Resources.Load("Matchable"+matchableId)) as GameObject;
		matchable.transform.parent = matchableCont.transform;
		matchable.transform.localPosition = new Vector3(0, 0, 50);
		matchable.transform.localScale = new Vector3(scale, scale, scale);
		Destroy(matchable.GetComponent<MatchableScript>());
 
		pAnimatorPlay animPlay = matchable.AddComponent<pAnimatorPlay>();
		animPlay.animator = matchable.GetComponent<pAnimator>();
		animPlay.Play("Default", false, true);
	}
 
	private void showReward()
	{
		buttonText.Text = T._("Thanks!");
 
		rewardCont.ShowReward(rewardType, rewardParam, false);
		// The gift shrinks from scale 1 to 0 over 0.3 seconds while the reward is shown.
		pTween.AddTween(giftCont, pTweenParams.BuildF(1, 0, 0.3f, pEasing.EaseType.linear, "ptuLocalScale"));
 
		GameManager.Instance.AddMapRescueLevel(levelId);
		EventManager.Instance.QueueEvent(new ValueUpdateEvent(ValueUpdateEvent.MAP, true));
 
		ActionData action = new ActionData();
		action.action = Constants.ACTION_MAP_RESCUE_COMPLETED;
		action.intParam1 = levelId;
		ConnectionManager.Instance.QueueAction(action, mapRescueCallback);
	}
 
	protected void mapRescueCallback(ActionResponse response)
	{
		// The server's answer overrides GameManager's stored rescue reward only when it names a
		// reward other than REWARD_NONE.
		if (response.intParam1 != Constants.REWARD_NONE)
		{
			GameManager.Instance.MapRescueRewardType = response.intParam1;
			GameManager.Instance.MapRescueRewardParam = response.intParam2;
		}
	}
 
	private void removeContent()
	{
		pQueue.Stop(raysBg);
		pTween.Stop(raysBg, null);
 
		rewardCont.Hide();
 
		Utils.DestroyChildren(matchableCont);
	}
 
	protected override void HandleEvent(IEvent e)
	{
		WindowEvent we = (WindowEvent) e;
		
		if(we.name.Equals(name))
		{
			if(we.action.Equals("Show"))
			{
				rewardType = we.param;
				rewardParam = we.param2;
				matchableId = we.param3;
				levelId = we.param4;
 
				// Resetting this flag makes the next press reveal the reward rather than close the
				// window.
				wasRewardShown = false;
				// On the first Show removeLater is still null; on later ones it is the pending
				// cleanup from the previous Hide.
				ThreadsafeTimer.Instance.FireAll(removeLater);
				initCont();
			}
			else if(we.action.Equals("Hide"))
			{
				ThreadsafeTimer.Instance.Later(0.5f, removeLater = delegate(object obj){
					removeContent();
				});
			}
		}
	}
 
	public void OnButton()
	{
		// The flag is set before showReward runs, so the reward is granted and reported once per
		// Show.
		if (!wasRewardShown)
		{
			wasRewardShown = true;
			showReward();
		}
		else
		{
			EventManager.Instance.QueueEvent(new WindowEvent("MapRescueWindow", "Hide", 0, 0, 0, 0));
		}
	}
}
