/*
 * Marks a chosen hex with a scaled sprite and a particle system, and keeps the hex coordinates set
 * through SetPosition.
 */
using UnityEngine;

public class HexSelectionScript : MonoBehaviour {
public tk2dSprite sprite;
public ParticleSystem part;
public int x, y;
float anim = 0.3f;

public void SetPosition(int x, int y) {
	this.x = x;
	this.y = y;
}
public void Show(bool doAnim) {
	if (doAnim) {
		// Grows the sprite's local scale from 0 to 1 over anim seconds with ease-out cubic.
		pTween.AddTween(sprite.gameObject, pTweenParams.BuildF(0, 1, anim, pEasing.EaseType.easeOutCubic, "ptuLocalScale"));
	}
	part.Play();
}
/// <summary>
/// Shrinks only the sprite; unlike Hide, the particles and the object stay.
/// </summary>
public void HideSprite(bool doAnim) {
	if (doAnim) {
		pTween.AddTween(sprite.gameObject, pTweenParams.BuildF(sprite.transform.localScale.x, 0f, anim, pEasing.EaseType.easeOutCubic, "ptuLocalScale"));
	}
	else {
		sprite.transform.localScale = Vector3.zero;
	}
}
public void Hide(bool doAnim) {
	if (doAnim) {
		// Emission is stopped so no new particles appear while the sprite shrinks, and
		// "ptcDestroyParent" is passed along with the tween. The non-animated branch destroys the
		// object at once.
		part.emissionRate = 0;
		pTween.AddTween(sprite.gameObject, pTweenParams.BuildF(sprite.transform.localScale.x, 0f, anim, pEasing.EaseType.easeOutCubic, "ptuLocalScale", "ptcDestroyParent"));
	}
	else {
		Destroy(gameObject);
	}
}
}
