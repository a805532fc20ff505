/*
 * Spawns pooled fish and instantiated schools at random intervals and moves them, spreading spawns
 * evenly over horizontal lanes that fill the generator's height. Start builds the lanes, and
 * Update spawns and moves fish each frame while enabled. While disabled, the generator adds up the
 * elapsed time. When it is enabled again it fast-forwards at most MAX_DELAY seconds, so the area
 * is already populated instead of filling from empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class FishGenerator : MonoBehaviour {

	#region variables
	public float height;
	
	[HideInInspector]
	public float laneHeight;
	[HideInInspector]
	public float fishHeight;
	
	[HideInInspector]
	public float timeFrom;
	[HideInInspector]
	public float timeTo;
	
	[HideInInspector]
	public float speedFrom;
	[HideInInspector]
	public float speedTo;
	
	[HideInInspector]
	public float scaleX;
	
	[HideInInspector]
	public float scaleFrom;
	[HideInInspector]
	public float scaleTo;

	[HideInInspector]
	public float selfDestructMin;
	[HideInInspector]
	public float selfDestructMax;

	protected float nextIn;
	protected int fishIndex;
	
	[HideInInspector]
	public List<string> fishNames;
	
	public int schoolEvery;
	public List<string> schoolNames;
	public float schoolScale;
	public float schoolFishScaleVariance;
	public string schoolNameReplace;
	
	protected class FishLane {
		public float yFrom;
		public float yTo;
		public int index;
	}
	
	protected List<FishLane> lanes = new List<FishLane>();

	/// <summary>
	/// Starts at 100, so the first spawn is a school whenever schoolEvery is between 1 and 101 (the
	/// first increment makes it 101).
	/// </summary>
	protected int schoolIndex = 100;
	protected float MAX_DELAY = 20.0f;
	#endregion
	
	protected List<MapFish> allFish = new List<MapFish>();
	protected List<MapSchool> allSchools = new List<MapSchool>();
	protected bool isEnabled;
	protected float disabledTime;
	
	#region monobehaviour
	void Start () {
		lanes = new List<FishLane>();
		// The lane count rounds down: height 10 with laneHeight 3 gives 3 lanes. Each lane's y
		// range is then shrunk by half a fish height at both ends, so fish stay inside the lane.
		int count = Mathf.FloorToInt(height / laneHeight);
		
		for (int i = 0; i < count; i++) {
			FishLane lane = new FishLane();
			lane.yFrom = laneHeight * i;
			lane.yTo = lane.yFrom + laneHeight;
			lane.yFrom += fishHeight / 2.0f;
			lane.yTo -= fishHeight / 2.0f;
			lane.index = 0;
			lanes.Add(lane);
		}
		
		disabledTime = MAX_DELAY;
		Update();
	}

	void Update () {
		if (isEnabled) {
			if (disabledTime > 0) {
				if (disabledTime > MAX_DELAY) {
					disabledTime = MAX_DELAY;
				}
				updatePositions(disabledTime);
				// Existing objects were first moved by the whole gap. The gap is then replayed in
				// one-second steps, and each spawn is advanced by the time left. With 3.5 s, the
				// steps pass 3.5, 2.5, 1.5 and 0.5.
				for (float i = 0; i < disabledTime; i++) {
					updateFish(1.0f, disabledTime - i);
				}
				disabledTime = 0;
				updateFish(Time.deltaTime);
			} else {
				updateFish(Time.deltaTime);
				updatePositions(Time.deltaTime);
			}
		} else {
			disabledTime += Time.deltaTime;
		}
	}
	#endregion
	
	#region positions
	protected void updatePositions(float time) {
		foreach (MapFish fish in allFish.ToArray()) {
			// UpdatePos returns true once an object is finished. Fish go back to the pool and
			// schools are destroyed. The loop runs over a copy so that items can be removed from
			// the list during it.
			if (fish.UpdatePos(time)) {
				ObjectPool.Instance.Reclaim(fish.gameObject);
				allFish.Remove(fish);
			}
		}
		
		foreach (MapSchool school in allSchools.ToArray()) {
			if (school.UpdatePos(time)) {
				Destroy(school.gameObject);
				allSchools.Remove(school);
			}
		}
	}
	#endregion
	
	#region fish
	protected void updateFish(float time, float initTime = 0) {
		nextIn -= time;
		
		while (nextIn < 0) {
			nextIn += Utils.GetRandomFloat(timeFrom, timeTo);
			schoolIndex++;
			
			if (schoolIndex >= schoolEvery && schoolEvery > 0) {
				schoolIndex = 0;
				generateSchool(getLane(), initTime);
			} else {
				generateFish(getLane(), initTime);
			}
		}
	}
	
	protected FishLane getLane() {
		// Picks at random among the lanes used the fewest times and counts the use, so spawns go
		// through every lane before any lane gets another.
		int index = int.MaxValue;
		
		foreach (FishLane lane in lanes) {
			if (lane.index < index) {
				index = lane.index;
			}
		}
		
		List<FishLane> arr = new List<FishLane>();
		
		foreach (FishLane lane in lanes) {
			if (lane.index == index) {
				arr.Add(lane);
			}
		}
		
		FishLane res = Utils.GetRandomItem(arr);
		
		res.index += 1;
		
		return res;
	}
	
	protected void generateSchool(FishLane lane, float initTime = 0) {
		float speed = Utils.GetRandomFloat(speedFrom, speedTo);
		// p is where the speed falls in its range, 0 at speedFrom and 1 at speedTo. It sets the z
		// offset (0 to 500) and is then reused as the lerp factor for scale.
		float p = (speed - speedFrom) / (speedTo - speedFrom);
		string schoolName = Utils.GetRandomItem<string>(schoolNames);
		
		GameObject go = (GameObject) Instantiate(Resources.Load(schoolName));
		go.transform.parent = transform;
		go.transform.localPosition = new Vector3(0, -Utils.GetRandomFloat(lane.yFrom, lane.yTo), p * 500);
		
		MapSchool school = go.AddComponent<MapSchool>();
		p = Mathf.Lerp(scaleFrom, scaleTo, p);
		
		school.Init(speed, schoolScale * p);
		school.InitFish(schoolName.Replace("School", schoolNameReplace), p, schoolFishScaleVariance, scaleX);
		school.SelfDestruct(selfDestructMin, selfDestructMax);
		
		school.UpdatePos(initTime);
		
		allSchools.Add(school);
	}
	
	protected void generateFish(FishLane lane, float initTime = 0) {
		float speed = Utils.GetRandomFloat(speedFrom, speedTo);
		float p = (speed - speedFrom) / (speedTo - speedFrom);
		
		fishIndex++;

		GameObject go = ObjectPool.Instance.GetObject(	fishNames[fishIndex % fishNames.Count]);
		go.transform.parent = transform;
		go.transform.localPosition = new Vector3(0, -Utils.GetRandomFloat(lane.yFrom, lane.yTo), p * 500);
		
		MapFish fish = go.AddComponent<MapFish>();
		p  = Mathf.Lerp(scaleFrom, scaleTo, p);
		
		fish.Init(speed, p, scaleX);
		fish.SelfDestruct(selfDestructMin, selfDestructMax);
		
		fish.UpdatePos(initTime);

		allFish.Add(fish);
	}
	#endregion
	
	#region enabled
	public bool Enabled {
		set {
			isEnabled = value;
			foreach (MapFish fish in allFish) {
				fish.Enabled = value;
			}
			foreach (MapSchool school in allSchools) {
				school.Enabled = value;
			}
		}
	}
	#endregion
}
