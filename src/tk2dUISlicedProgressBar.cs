/*
 * Sets a sliced sprite's width from a 0 to 1 Value, tweening to it when animateTime is positive
 * and setting it directly otherwise.
 */
using UnityEngine;

[AddComponentMenu("2D Toolkit/UI/tk2dUISlicedProgressBar")]
public class tk2dUISlicedProgressBar : MonoBehaviour
{
	public tk2dSlicedSprite slicedSpriteBar;
	public float animateTime;
	
	float length;
	float minLength;
	float percent = 1;
	
	void Awake()
	{
		tk2dSpriteDefinition d = slicedSpriteBar.GetCurrentSpriteDef();
		Vector3 s = d.boundsData[1];
		// This is the border width in local units, scaled from texels by bounds width over texel
		// width. Value 0 shrinks the bar to this width, and Value 1 restores the width it had in
		// Awake.
		minLength = (slicedSpriteBar.borderLeft + slicedSpriteBar.borderRight)*(s.x/d.texelSize.x);
		length = slicedSpriteBar.dimensions.x - minLength;
	}
	
	public float Value
	{
		get
		{
			return percent;
		}
		set
		{
			percent = Mathf.Clamp(value, 0, 1);
			float toVal = minLength + length * percent;
			if (animateTime > 0)
			{
				pTween.Stop(gameObject);
				pTween.AddTween(gameObject, pTweenParams.BuildF(slicedSpriteBar.dimensions.x, toVal, animateTime, pEasing.EaseType.easeInOutSine, "ptuDimensionsX", null, false));
			}
			else
			{
				pTween.Stop(gameObject);
				ptuDimensionsX(toVal);
			}
		}
	}
	
	void ptuDimensionsX(float val)
	{
		Vector2 v = slicedSpriteBar.dimensions;
		v.x = val;
		slicedSpriteBar.dimensions = v;
	}
}
