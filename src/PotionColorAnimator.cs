/*
 * Cycles the sprite's color from red to yellow to blue and back to red, each step a 0.5 s linear
 * tween, so one pass takes 1.5 s.
 */
using UnityEngine;

public class PotionColorAnimator : MonoBehaviour
{
	public tk2dSprite sprite;
	
	// Use this for initialization
	void Start ()
	{
		float time = 0.5f;
		Color c0 = new Color(1.0f, 0.0f, 0.0f, 1.0f);
		Color c1 = new Color(1.0f, 1.0f, 0.0f, 1.0f);
		Color c2 = new Color(0.0f, 0.0f, 1.0f, 1.0f);
		
		// The queue belongs to this object, while the tweens drive the sprite's own object.
		pQueue queue = pQueue.AddQueue(gameObject, true);
		queue.AddTween(sprite.gameObject, pTweenParams.BuildC(c0, c1, time, pEasing.EaseType.linear, "ptuSpriteColor", null), time);
		queue.AddTween(sprite.gameObject, pTweenParams.BuildC(c1, c2, time, pEasing.EaseType.linear, "ptuSpriteColor", null), time);
		queue.AddTween(sprite.gameObject, pTweenParams.BuildC(c2, c0, time, pEasing.EaseType.linear, "ptuSpriteColor", null), time);
	}
	
}
