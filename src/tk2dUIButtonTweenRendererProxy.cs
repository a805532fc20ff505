/*
 * Relays this object's visibility callbacks to parentTween, which must be assigned.
 */
using UnityEngine;

public class tk2dUIButtonTweenRendererProxy : MonoBehaviour 
{
	public tk2dUIButtonTween parentTween;

	void OnBecameVisible()
	{
		parentTween.OnVisible();
	}
	
	void OnBecameInvisible()
	{
		parentTween.OnInvisible();
	}
}
