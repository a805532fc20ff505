using UnityEngine;

/// <summary>
/// Loops a pulse on a gift icon to draw the eye; Stop puts the icon back as it was.
/// </summary>
public class GiftIconAnimator : MonoBehaviour {
	private Vector3 originalScale;
	private float time;

	/// <summary>
	/// Calling it again on an animated icon keeps the running animation.
	/// </summary>
	public static void Animate(GameObject go) {
		if (go == null) {
			return;
		}
		GiftIconAnimator anim = go.GetComponent<GiftIconAnimator>();
		if (anim == null) {
			anim = go.AddComponent<GiftIconAnimator>();
			anim.enabled = false;
		}
		if (!anim.enabled) {
			anim.originalScale = go.transform.localScale;
			anim.time = 0;
			anim.enabled = true;
		}
	}

	public static void Stop(GameObject go) {
		if (go == null) {
			return;
		}
		GiftIconAnimator anim = go.GetComponent<GiftIconAnimator>();
		if (anim != null && anim.enabled) {
			anim.enabled = false;
			go.transform.localScale = anim.originalScale;
		}
	}

	/// <summary>
	/// Two pulses every 1.5 s, each growing the icon by up to 10%.
	/// </summary>
	void Update() {
		time += Time.deltaTime;
		float wave = Mathf.Sin(time * Mathf.PI * 2 / 1.5f);
		transform.localScale = originalScale * (1 + 0.1f * Mathf.Abs(wave));
	}
}
