/*
 * Shows or hides one life icon by scaling its foreground sprite uniformly to 1 or 0, either
 * tweened from its current scale or set at once.
 */
using UnityEngine;

public class TopBarLife : MonoBehaviour {

	private float ANIM_TIME_IN	= 0.7f;
	private float ANIM_TIME_OUT	= 0.7f;

	//-------------------------------------------------
	// Componentes
	//-------------------------------------------------
	public tk2dBaseSprite fgSprite;

	//-------------------------------------------------
	// Funciones
	//-------------------------------------------------
	public void Show(bool animate=true) {
		// Only the x scale is read as the start value, which assumes a uniform scale like the one
		// both methods set.
		float fromScale = fgSprite.transform.localScale.x;
		float toScale = 1.0f;

		// A running tween is stopped first, so a Hide issued during an unfinished Show does not
		// fight it.
		pTween.Stop(fgSprite.gameObject);

		// With animate false, or when already at the target scale, the scale is set directly and
		// no tween is added.
		if(animate && fromScale != toScale) {
			//Animación
			pTween.AddTween(fgSprite.gameObject,
				pTweenParams.BuildF(fromScale, toScale, ANIM_TIME_IN, pEasing.EaseType.easeOutBounce5, "ptuLocalScale"));
		}
		else {
			fgSprite.transform.localScale = new Vector3(toScale,toScale,toScale);
		}
	}

	public void Hide(bool animate=true) {
		float fromScale = fgSprite.transform.localScale.x;
		float toScale = 0.0f;

		pTween.Stop(fgSprite.gameObject);

		if(animate && fromScale != toScale) {
			//Animación
			pTween.AddTween(fgSprite.gameObject,
				pTweenParams.BuildF(fromScale, toScale, ANIM_TIME_IN, pEasing.EaseType.easeOutSine, "ptuLocalScale"));
		}
		else {
			fgSprite.transform.localScale = new Vector3(toScale,toScale,toScale);
		}
	}
}
