/*
 * Collects the gradient, gradient sprites, animators and particle systems under this object once,
 * then switches them all on or off together so one board background section is shown or hidden as
 * a unit. It starts hidden because Awake ends with UpdateState(false).
 */
using UnityEngine;
using System.Collections.Generic;


public class BoardBackgroundInfo : MonoBehaviour {
	public int id;

	protected GradientBuilder gradient;
	protected List<tk2dGradientSprite> silhouettes = new List<tk2dGradientSprite>();
	protected List<pAnimator> sideObjects = new List<pAnimator>();
	protected List<ParticleSystem> sideObjectParticleSystems = new List<ParticleSystem>(); 

	void Awake () {
		gradient = gameObject.GetComponentInChildren<GradientBuilder>();
		foreach (tk2dGradientSprite silhouette in gameObject.GetComponentsInChildren<tk2dGradientSprite>()) {
			silhouettes.Add(silhouette);
		}
		foreach (pAnimator sideObject in gameObject.GetComponentsInChildren<pAnimator>()) {
			sideObjects.Add(sideObject);
		}
		foreach (ParticleSystem particle in gameObject.GetComponentsInChildren<ParticleSystem>()) {
			sideObjectParticleSystems.Add(particle);
		}
		UpdateState (false);
	}

	public void UpdateState(bool val) {
		gradient.Enabled = val;
		foreach (tk2dGradientSprite silhouette in silhouettes) {
			silhouette.Enabled = val;
		}
		foreach (pAnimator sideObject in sideObjects) {
			if (val) {
				sideObject.Resume();
			} else {
				sideObject.Pause();
			}
			sideObject.Enabled = val;
		}
		foreach (ParticleSystem particle in sideObjectParticleSystems) {
			if (val) {
				particle.Play();
			} else {
				particle.Pause();
			}
		}
		// Besides disabling its parts, a hidden section is moved 10000 units to the left in local
		// x, out of view. A shown section goes back to the local origin.
		transform.localPosition = new Vector3(val ? 0 : -10000, 0, 0);
	}

}
