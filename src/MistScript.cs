using UnityEngine;

/// <summary>
/// Mist over one cell of a tall board, covering the rows outside the visible part.
/// </summary>
public class MistScript : MonoBehaviour
{
	public static float ANIM_TIME = 0.5f;
	public tk2dSprite mistSprite;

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
		pTween.Stop(mistSprite.gameObject);
		if (animate)
		{
			pTween.AddTween(mistSprite.gameObject, pTweenParams.BuildF(mistSprite.color.a, alpha, ANIM_TIME, pEasing.EaseType.easeOutSine, "ptuSpriteAlpha"));
		}
		else
		{
			Color c = mistSprite.color;
			c.a = alpha;
			mistSprite.color = c;
		}
	}
}
