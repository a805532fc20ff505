using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A school of map fish, the group version of MapFish: the school prefab's children are the
/// places of its fish, and the school swims as one.
/// </summary>
public class MapSchool : MonoBehaviour
{
	protected float speed;
	protected float spread;
	protected float selfDestructMin, selfDestructMax;
	protected List<GameObject> fish = new List<GameObject>();

	/// <summary>
	/// scale spreads the places apart; the fish get their own size in InitFish.
	/// </summary>
	public void Init (float speed, float scale)
	{
		this.speed = speed;
		spread = scale;
	}

	/// <summary>
	/// Puts a fish of the given prefab on every place, sized p within +-scaleVariance and facing
	/// the way scaleX says, as MapFish does. The fish are children, so they go with the school.
	/// </summary>
	public void InitFish (string fishResourceName, float p, float scaleVariance, float scaleX)
	{
		List<Transform> places = new List<Transform>();
		foreach (Transform place in transform) {
			places.Add(place);
		}
		foreach (Transform place in places) {
			place.localPosition = new Vector3(place.localPosition.x * spread * scaleX, place.localPosition.y * spread, place.localPosition.z);
			GameObject go = Instantiate(Resources.Load(fishResourceName)) as GameObject;
			go.transform.parent = place;
			go.transform.localPosition = Vector3.zero;
			float scale = p * Utils.GetRandomFloat(1 - scaleVariance, 1 + scaleVariance);
			go.transform.localScale = new Vector3(scale * scaleX, scale, scale);
			pAnimator animator = go.GetComponent<pAnimator>();
			if (animator != null) {
				animator.Play("Move", 0, true);
			}
			fish.Add(go);
		}
	}

	public void SelfDestruct (float min, float max)
	{
		selfDestructMin = min;
		selfDestructMax = max;
	}

	public bool Enabled
	{
		set {
			foreach (GameObject go in fish) {
				if (go.GetComponent<MeshRenderer>() != null) go.GetComponent<MeshRenderer>().enabled = value;
			}
		}
	}

	public bool UpdatePos (float diff)
	{
		transform.localPosition += new Vector3(diff * speed, 0, 0);
		// As MapFish: a bound of zero means no limit on that side.
		return (selfDestructMin != 0 && transform.localPosition.x < selfDestructMin) ||
			(selfDestructMax != 0 && transform.localPosition.x > selfDestructMax);
	}
}
