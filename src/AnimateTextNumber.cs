/*
 * Counts a text mesh's number toward a target: Start tweens a float from the currently parsed
 * value, and the tween calls updateText by name on each step.
 */
using UnityEngine;

public class AnimateTextNumber : MonoBehaviour 
{
	public tk2dTextMesh text;
	
	public static void Start(tk2dTextMesh target, int toVal, float time)
	{		
		int old = Utils.ParseInt(target.Text);
		if (old == toVal)
			return;
	
		pTween.Stop(target.gameObject);
		pTween.AddTween(target.gameObject, pTweenParams.BuildF(old, toVal, time, pEasing.EaseType.linear, "updateText", null, false));
		// The tween needs this component on the object to receive the updateText calls.
		if(target.gameObject.GetComponent<AnimateTextNumber>() == null)
		{
			AnimateTextNumber anim = target.gameObject.AddComponent<AnimateTextNumber>();
			anim.text = target;
		}
	}
	
	void updateText(float val)
	{
		text.Text = Utils.FormatNumber((int)Mathf.Round(val));
	}
}
