/*
 * Scales the object uniformly in Awake by the ratio of virtual to design width, plus five percent.
 */
using UnityEngine;

public class StretchToWidth : MonoBehaviour {
	void Awake () {
		float scale = GUIManager.Instance.VirtualWidth / GUIManager.Instance.DesignWidth * 1.05f;
		transform.localScale = new Vector3(scale, scale, scale);
	}
}
