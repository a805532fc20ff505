using UnityEngine;

/// <summary>
/// A board sprite shown and hidden by fading its alpha: the mist over a cell and the arrow under a
/// bottom column. The effect highlights fade the same way through Fade.
/// </summary>
public abstract class SpriteFadeScript : MonoBehaviour
{
	public void Show(bool animate)
	{
		fade(1f, animate);
	}

	public void Hide(bool animate)
	{
		fade(0f, animate);
	}

	protected abstract void fade(float alpha, bool animate);

	/// <summary>
	/// Stops the sprite's running fade, then tweens its alpha to alpha over time, or sets it at once.
	/// </summary>
	public static void Fade(tk2dSprite sprite, float alpha, float time, bool animate)
	{
		pTween.Stop(sprite.gameObject);
		if (animate)
		{
			pTween.AddTween(sprite.gameObject, pTweenParams.BuildF(sprite.color.a, alpha, time, pEasing.EaseType.easeOutSine, "ptuSpriteAlpha"));
		}
		else
		{
			Color c = sprite.color;
			c.a = alpha;
			sprite.color = c;
		}
	}
}
