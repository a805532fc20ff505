/*
 * Runs a one-shot flash. It starts inactive, and Show reactivates it, fades alpha from 0.8 to 0
 * and scales it from 1 to 1.5 over half a second, after which fadeOutDone deactivates it again.
 */
using UnityEngine;

public class TurnEffectScript : MonoBehaviour {

	//-------------------------------------------------
	// Unity
	//-------------------------------------------------
	void Awake () {
		fadeOutDone();
	}

	//-------------------------------------------------
	// Funciones
	//-------------------------------------------------
	public void Show() {
		Utils.ObjectActive(gameObject, true);

		pQueue.Stop(gameObject);
		pTween.Stop(gameObject);

		// Scale is reset because an earlier flash may have stopped at up to 1.5.
		transform.localScale = Vector3.one;



		pQueue queue = pQueue.AddQueue(gameObject, false);
		queue.AddTween(gameObject, pTweenParams.BuildF(0.8f, 0.0f, 0.5f,
				pEasing.EaseType.easeInSine, "ptuSpriteAlpha"), .0f);
		// The callback sits on the scale tween, so the object is deactivated when that tween ends.
		queue.AddTween(gameObject, pTweenParams.BuildF(1f, 1.5f, 0.5f,
				pEasing.EaseType.easeInSine, "ptuLocalScale", "fadeOutDone"), .0f);
	}

	protected void fadeOutDone() {
		Utils.ObjectActive(gameObject, false);
	}
}
