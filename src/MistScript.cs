/// <summary>
/// Mist over one cell of a tall board, covering the rows outside the visible part.
/// </summary>
public class MistScript : SpriteFadeScript
{
	public static float ANIM_TIME = 0.5f;
	public tk2dSprite mistSprite;

	protected override void fade(float alpha, bool animate)
	{
		Fade(mistSprite, alpha, ANIM_TIME, animate);
	}
}
