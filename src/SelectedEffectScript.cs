/*
 * Starts two particle systems just after Init; DestroyEffect stops emission and removes the object
 * a second later, so existing particles can fade.
 */
using UnityEngine;

public class SelectedEffectScript : MonoBehaviour {

    public ParticleSystem particleSystem;
    public ParticleSystem circleParticleSystem;

    public void Init () {
        ThreadsafeTimer.Add(gameObject)
        .Later(0.01f, delegate (object obj) {
            particleSystem.Play();
            circleParticleSystem.Play();
        });
    }

    public void DestroyEffect () {
        particleSystem.emissionRate = circleParticleSystem.emissionRate = 0;
        DelayedDestroyScript.AddDestroy(gameObject, 1f);
    }
}
