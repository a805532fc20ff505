/*
 * Holds one level slot on the map. Awake reads the level id from the object name, keeps the z
 * rotation, then clears it. Init creates the MapLevel child once, passing it that rotation, then
 * adds or removes a MapRescue overlay that hides the turtle while it is shown. Finally it forwards
 * the state to MapLevelScript.Change. Clicks routed to levelSelected go to the target when the
 * level is unlocked, otherwise they queue a rescue info window.
 */
using UnityEngine;

public class MapLevelCont : MonoBehaviour
{
	public GameObject tmpSprite;
	protected MapLevelScript turtleObject;
	protected MapRescueScript mapRescueItem;
	public int LevelId {get; private set;}
	private float rotation;
	protected GameObject targetObj;
	protected bool isUnlocked;
	protected string targetMethod = string.Empty;
	#region overrides

	private void Awake ()
	{
		// The id is parsed from the characters after the first five of the name.
		LevelId = Utils.ParseInt(name.Substring(5));
		rotation = transform.localRotation.eulerAngles.z;
		// The rotation is moved off this transform and reapplied only to the turtle's inner
		// container by MapLevelScript.Init.
		transform.localRotation = Quaternion.identity;
		Destroy(tmpSprite);
	}

	#endregion

	public void Init (int stars, bool isUnlocked, bool isActive, GameObject target, string clickMethod, bool animate = true, bool isMapRescue = false)
	{
		targetObj = target;
		targetMethod = clickMethod;
		// MapLevelScript.Init, which wires the click target and method, runs only on the first
		// call. Later calls only update the state.
		if (turtleObject == null) {
			GameObject go = Instantiate(Resources.Load("MapLevel")) as GameObject;
			go.transform.parent = transform;
			go.transform.localPosition = Vector3.zero;
			turtleObject = go.GetComponent<MapLevelScript>();
			turtleObject.Init(LevelId, isUnlocked, isActive, stars, rotation, target, clickMethod);
		}

		// This runs after the turtle exists because it switches the turtle's active state.
		mapRescue (isMapRescue, isUnlocked, target, clickMethod);

		turtleObject.Change(isUnlocked, isActive, stars, animate);
	}

	private void mapRescue (bool mapRescue, bool isUnlocked, GameObject target, string clickMethod)
	{	
		// Removing the overlay shows the turtle again, and adding one hides it.
		if (!mapRescue && mapRescueItem != null) {
			Destroy(mapRescueItem.gameObject);
			Utils.ObjectActive(turtleObject.gameObject, true);
			mapRescueItem = null;
		} 
		else if (mapRescue && mapRescueItem == null) {
			Utils.ObjectActive(turtleObject.gameObject, false);

			GameObject go = Instantiate(Resources.Load("MapRescue")) as GameObject;
			go.transform.parent = transform;
			go.transform.localPosition = new Vector3(0, 0, -500);
			mapRescueItem = go.GetComponent<MapRescueScript>();

			mapRescueItem.Init(GameUtils.GetMapRescueMatchableByLevel(LevelId));
			// Overlay clicks are sent to this object under the clickMethod name.
			mapRescueItem.uiItem.sendMessageTarget = gameObject;
			mapRescueItem.uiItem.SendMessageOnClickMethodName = clickMethod;
		}	
	
		if (mapRescueItem != null) {
			// The animation argument is whether the previous level has been completed, refreshed
			// on every call while an overlay exists.
			mapRescueItem.PlayAnim( GameManager.Instance.IsLevelCompleted( GameUtils.GetLevel( LevelId ).previousLevelId ) );
		}
		// Stored for levelSelected to choose between forwarding and the info window.
		this.isUnlocked = isUnlocked;
	}

	public void levelSelected (tk2dUIItem item)
	{
		// Does nothing unless both a target and a method name are set.
		if (targetObj != null && targetMethod.Length > 0) {
			if (isUnlocked) {
				// Sends the turtle's uiItem rather than the clicked item, so the receiver gets the
				// same argument as a direct turtle click.
				targetObj.SendMessage(targetMethod, turtleObject.uiItem, SendMessageOptions.DontRequireReceiver);
			} 
			else {
				AudioMgr.Instance.PlaySound("gui_button", aVolume: 0);
				EventManager.Instance.QueueEvent(new WindowEvent("MapRescueInfoWindow", "Show", GameUtils.GetMapRescueMatchableByLevel(LevelId), LevelId));
			}
		}
	}

	public void Show ()
	{
		if (turtleObject != null) {turtleObject.Show();}
	}

	public void Hide ()
	{
		if (turtleObject != null) {turtleObject.Hide();}
	}
}
