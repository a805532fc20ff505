/// <summary>
/// Arrow under a bottom column. The board tweens this object's position, so showing and hiding
/// fade the arrow sprite instead.
/// </summary>
public class BottomArrowScript : SpriteFadeScript
{
	public static float ANIM_TIME = 0.3f;
	public tk2dSprite arrowSprite;

	protected override void fade(float alpha, bool animate)
	{
		Fade(arrowSprite, alpha, ANIM_TIME, animate);
	}
}
