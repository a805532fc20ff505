/*
 * Moves a fish horizontally by speed times a step and reports when it has passed one of its
 * removal bounds. Init sets speed and mirrored scale and starts the looping "Move" animation, and
 * SelfDestruct sets the bounds.
 */
using UnityEngine;

public class MapFish : MonoBehaviour
{
	protected float speed;
	protected float selfDestructMin, selfDestructMax;

	public void Init (float speed, float scale, float scaleX)
	{
		this.speed = speed;
		transform.localScale = new Vector3(scale * scaleX, scale, scale);
		GetComponent<pAnimator>().Play("Move", 0, true);
	}

	public void SelfDestruct (float min, float max)
	{
		selfDestructMin = min;
		selfDestructMax = max;
	}

	public bool Enabled
	{
		get {return GetComponent<MeshRenderer>() != null && GetComponent<MeshRenderer>().enabled;}
		set {if(GetComponent<MeshRenderer>() != null) GetComponent<MeshRenderer>().enabled = value;}
	}

	public bool UpdatePos (float diff)
	{
		transform.localPosition += new Vector3(diff * speed, 0, 0);
		// A bound of 0 turns off that side, so a window of (0, 1500) only checks x > 1500.
		return (selfDestructMin != 0 && transform.localPosition.x < selfDestructMin) ||
			(selfDestructMax != 0 && transform.localPosition.x > selfDestructMax);
	}
}
