/*
 * Moves the object left at speed units per second while Play is active, with its y bobbing on a
 * sine of the given amplitude; Play first resets it to the origin at z -1000, and Stop freezes it
 * where it is.
 */
using UnityEngine;

public class TransitionTopScript : MonoBehaviour {
	public float amplitude = 10f;
	public float period = 10f;
	public float speed = 20f;

	private bool isRunning = false;

	//-------------------------------------------------
	// Funciones
	//-------------------------------------------------
	public void Play() {
		transform.localPosition = new Vector3(0,0,-1000);

		isRunning = true;
	}

	//-------------------------------------------------
	// Unity
	//-------------------------------------------------
	void Update() {

		if (isRunning) {
			Vector3 pos = transform.localPosition;
			pos -= new Vector3(Time.deltaTime * speed, 0f, 0f);

			// y is recomputed from global time rather than accumulated. sin(PI·period·t) makes
			// period/2 cycles per second, so period 10 gives 5.
			pos.y = Mathf.Sin(Mathf.PI * period * Time.time) * amplitude;
			transform.localPosition = pos;
		}
	}

	public void Stop() {
		isRunning = false;
	}
}
