using UnityEngine;

/// <summary>
/// A fish of the map-to-level transition, chased across the screen; it wears the fish sprite of
/// the section being entered.
/// </summary>
public class TransitionFish : MonoBehaviour
{
	public tk2dSprite chasedFish;

	public bool Enabled
	{
		set {Utils.ObjectActive(gameObject, value);}
	}

	/// <summary>
	/// Same sprite names as the map's fish (BoardBackgroundsScript): section 2 gives MapS2Fish1.
	/// </summary>
	public void InitChasedFish (int sectionId)
	{
		chasedFish.SetSprite(Sprintf.s("MapS%dFish1", sectionId));
	}
}
