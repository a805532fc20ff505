/*
 * Lays out a fixed set of pooled fish across the screen. Awake sizes a vertical band from the
 * virtual screen height. Init, which reads that height and so must follow Awake, cuts the band
 * into lanes and places fish from right to left at even spacing, each in a random lane. Deinit
 * hands every fish back to the pool.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FishGeneratorStatic : MonoBehaviour
{
	public float height;
	public float laneHeight;
	public float fishHeight;
	public float distanceBetweenFish;
	public float scaleFrom;
	public float scaleTo;
	public float scaleX;
	public List<string> fishNames;

	protected List<GameObject> generatedFish = new List<GameObject>();

	private void Awake ()
	{
		// Keeps a 250-unit margin at top and bottom; VirtualHeight 1000 puts the generator at y
		// 250 with a band height of 500.
		float extraHeight = 250;
		transform.localPosition = new Vector3(transform.localPosition.x, GUIManager.Instance.VirtualHeight / 2 - extraHeight, transform.localPosition.z);
		height = GUIManager.Instance.VirtualHeight - extraHeight * 2;
	}

	public void Init ()
	{
		List<FishLane> allLanes = new List<FishLane>();
		// A partial lane at the bottom is dropped; height 500 with laneHeight 200 gives 2 lanes.
		int lanes = Mathf.FloorToInt(height / laneHeight);
		for (int i = 0; i < lanes; i ++) {
			FishLane fl = new FishLane();
			fl.yFrom = laneHeight * i;
			fl.yTo = fl.yFrom + laneHeight;
			// Each range is inset by half a fish so a fish placed anywhere in it stays inside its
			// lane.
			fl.yFrom += fishHeight / 2;
			fl.yTo -= fishHeight / 2;
			allLanes.Add(fl);
		}

		List<FishLane> lanesStack = new List<FishLane>();
		int neededFish = Mathf.RoundToInt(GUIManager.Instance.VirtualWidth / distanceBetweenFish);
		// The first fish starts past the screen width by twice the horizontal offset, and each
		// following fish moves distanceBetweenFish back toward the origin.
		float xShift = GUIManager.Instance.VirtualWidth + Mathf.Abs(transform.localPosition.x * 2);
		for (int i = 0; i < neededFish; i ++) {
			// Lanes are drawn without repeats and the set refills once it is empty, so every lane
			// is used before any lane repeats.
			if(lanesStack.Count <= 0) {
				lanesStack = new List<FishLane>(allLanes);
			}
			FishLane fl = Utils.GetRandomItemAndRemove(lanesStack);
			GameObject go = ObjectPool.Instance.GetObject(fishNames[i % fishNames.Count]);
			go.transform.parent = transform;
			float randomScale = Utils.GetRandomFloat(scaleFrom, scaleTo);
			// y is negated so lanes run downward from the generator. Depth grows with scale. A
			// scaleX of -1 mirrors both the x position and the sprite.
			go.transform.localPosition = new Vector3(scaleX * xShift, -Utils.GetRandomFloat(fl.yFrom, fl.yTo), randomScale * 500);
			go.transform.localScale = new Vector3(randomScale * scaleX, randomScale, randomScale);
			generatedFish.Add(go);
			xShift -= distanceBetweenFish;
		}
	}

	public void Deinit ()
	{
		foreach (GameObject go in generatedFish) {
			ObjectPool.Instance.Reclaim(go);
		}
		// The list is replaced so a later Init starts empty.
		generatedFish = new List<GameObject>();
	}

	#region internal class
	protected class FishLane
	{
		public float yFrom;
		public float yTo;
	}
	#endregion
}
