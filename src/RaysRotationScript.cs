/*
 * Sets this object's local rotation to val degrees around Z only.
 */
using UnityEngine;

public class RaysRotationScript : SafeEventListener
{
	
	private void raysRotationZ(float val)
	{
		transform.localRotation = Quaternion.Euler(new Vector3(0, 0, val));
		transform.parent.localScale = transform.parent.localScale;
	}
	
}
