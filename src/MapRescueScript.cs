using UnityEngine;

/// <summary>
/// Map marker of a rescue level: the trapped creature, playing its call for help once the level
/// before is completed. MapLevelCont wires uiItem's click.
/// </summary>
public class MapRescueScript : MonoBehaviour
{
	public tk2dUIItem uiItem;
	public GameObject matchableCont;
	protected pAnimatorPlay animPlay;

	/// <summary>
	/// Places a copy of the matchable with only its animator, as the rescue windows do.
	/// </summary>
	public void Init (int matchableId)
	{
		Utils.DestroyChildren(matchableCont);
		GameObject matchable = Instantiate(Resources.Load("Matchable" + matchableId)) as GameObject;
		matchable.transform.parent = matchableCont.transform;
		matchable.transform.localPosition = Vector3.zero;
		Destroy(matchable.GetComponent<MatchableScript>());
		animPlay = matchable.AddComponent<pAnimatorPlay>();
		animPlay.animator = matchable.GetComponent<pAnimator>();
	}

	public void PlayAnim (bool previousLevelCompleted)
	{
		animPlay.Play(previousLevelCompleted ? "MapRescue" : "Default", false, true);
	}
}
