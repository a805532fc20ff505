using UnityEngine;

/// <summary>
/// Highlight of one board cell: shown on the cells an effect would hit, at half alpha on selected
/// cells while plus bonuses are on, hidden otherwise.
/// </summary>
public class EffectHighlightScript : MonoBehaviour
{
	public static float ANIM_TIME = 0.2f;
	public tk2dSprite highlightSprite;
	// -1 so the first call always applies.
	protected float alpha = -1f;

	public void Show()
	{
		setAlpha(1f, true);
	}

	public void HalfAlpha()
	{
		setAlpha(0.5f, true);
	}

	public void Hide(bool animate)
	{
		setAlpha(0f, animate);
	}

	/// <summary>
	/// The board calls this for every cell on each change, so an unchanged alpha starts no tween.
	/// </summary>
	protected void setAlpha(float val, bool animate)
	{
		if (val == alpha)
			return;
		alpha = val;
		SpriteFadeScript.Fade(highlightSprite, val, ANIM_TIME, animate);
	}
}
