/*
 * Shows an info window for a fishie that sits further along the map. A "Show" window event
 * addressed to this object's name carries the matchable id and a target level id. The handler then
 * fills in how many levels are left and spawns an animated copy of that matchable. A "Hide" event,
 * which the OK button queues itself, clears the copy half a second later.
 */
using UnityEngine;
 
public class MapRescueInfoWindow : SafeEventListener
{
	public tk2dTextMesh titleText;
	public tk2dTextMesh subtitleText;
	public tk2dTextMesh descriptionText;
	public tk2dTextMesh buttonText;
 
	public GameObject matchableCont;
	
	private void Awake()
	{
		titleText.Text = T._("Rescue Fishie");
		buttonText.Text = T._("OK");
 
		EventManager.Instance.AddListener(this, "WindowEvent");
	}
 
	protected void initCont(int matchableId, int levelId)
	{
		// Both level names are parsed as integers and the difference is taken. For example, target
		// name "25" and highest unlocked name "20" give 5 levels left.
		int levelsLeft = Utils.ParseInt(GameUtils.GetLevel(levelId).name)-Utils.ParseInt(GameUtils.GetLevel(GameManager.Instance.GetHighestUnlockedLevelId()).name);
		subtitleText.Text = T._("Please help me!");
		descriptionText.Text = Sprintf.s(T._("Clear ^%d%d^%d more levels to reach this fishie and get an awesome reward!"), Constants.TEXT_COLOR_HIGHLIGHT, levelsLeft, Constants.TEXT_COLOR_NORMAL);
 
		// Earlier copies are destroyed first, so each Show leaves exactly one matchable in the
		// container.
		Utils.DestroyChildren(matchableCont);
		float scale = 2f;
		GameObject matchable = Instantiate(Resources.Load("Matchable"+matchableId)) as GameObject;
		matchable.transform.parent = matchableCont.transform;
		matchable.transform.localPosition = new Vector3(0, 0, 50);
		matchable.transform.localScale = new Vector3(scale, scale, scale);
		// Destroying MatchableScript leaves only the model and its pAnimator, which the added
		// pAnimatorPlay then drives with the "MapRescue" animation.
		Destroy(matchable.GetComponent<MatchableScript>());
 
		pAnimatorPlay animPlay = matchable.AddComponent<pAnimatorPlay>();
		animPlay.animator = matchable.GetComponent<pAnimator>();
		animPlay.Play("MapRescue", false, true);
	}
 
	private void removeContent()
	{
		Utils.DestroyChildren(matchableCont);
	}
 
	protected override void HandleEvent(IEvent e)
	{
		WindowEvent we = (WindowEvent) e;
		
		if(we.name.Equals(name))
		{
			if(we.action.Equals("Show"))
			{
				initCont(we.param, we.param2);
			}
			else if(we.action.Equals("Hide"))
			{
				// The removal delegate is not stored anywhere, so unlike MapRescueWindow nothing
				// can fire or replace it before the half second passes.
				ThreadsafeTimer.Instance.Later(0.5f, delegate(object obj){
					removeContent();
				});
			}
		}
	}
 
	public void OnButton()
	{
		EventManager.Instance.QueueEvent(new WindowEvent("MapRescueInfoWindow", "Hide", 0, 0, 0, 0));
	}
}
