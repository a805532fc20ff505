/*
 * Removes its object through ScheduleDestroyScript 4.4 seconds after Start.
 */
using UnityEngine;

public class HelpEffectScript : MonoBehaviour {
private void Start() {
	ScheduleDestroyScript.ScheduleDestroy(gameObject, 4.4f);
}
}
