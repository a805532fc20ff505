using UnityEngine;

/// <summary>
/// Plays one animation on an animator that has no game script driving it (window previews,
/// tutorial creatures); with repeat it starts the animation again whenever it has ended.
/// </summary>
public class pAnimatorPlay : MonoBehaviour
{
	public pAnimator animator;
	public string animationName;
	public bool repeat;
	protected bool random;

	public void Play(string animationName, bool random, bool repeat)
	{
		this.animationName = animationName;
		this.random = random;
		this.repeat = repeat;
		animator.Play(animationName, 0, random);
	}

	private void Update()
	{
		if (repeat && animator != null && !animator.IsPlaying())
		{
			animator.Play(animationName, 0, random);
		}
	}
}
