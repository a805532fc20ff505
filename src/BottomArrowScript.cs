using UnityEngine;

/// <summary>
/// Arrow under a bottom column. The board tweens this object's position, so showing and hiding
/// fade the arrow sprite instead.
/// </summary>
public class BottomArrowScript : MonoBehaviour
{
	public static float ANIM_TIME = 0.3f;
	public tk2dSprite arrowSprite;

	public void Show(bool animate)
	{
		fade(1f, animate);
	}

	public void Hide(bool animate)
	{
		fade(0f, animate);
	}

	protected void fade(float alpha, bool animate)
	{
		pTween.Stop(arrowSprite.gameObject);
		if (animate)
		{
			pTween.AddTween(arrowSprite.gameObject, pTweenParams.BuildF(arrowSprite.color.a, alpha, ANIM_TIME, pEasing.EaseType.easeOutSine, "ptuSpriteAlpha"));
		}
		else
		{
			Color c = arrowSprite.color;
			c.a = alpha;
			arrowSprite.color = c;
		}
	}
}
