/*
 * Fades out a hex highlight by stopping its particles, then destroys it.
 */
using UnityEngine;

public class TutorialHexHighlight : MonoBehaviour {

    protected static float MAX_ALPHA = 0.8f;

    public tk2dSprite bgSprite;

    public void Appear () {
    }

    public void Remove () {
        foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>()) {
            ps.emissionRate = 0;
            ps.enableEmission = false;
        }
        // A scale tween from 1 to 1 changes nothing and serves as a one second wait before
        // destruction.
        pTween.AddTween(gameObject, pTweenParams.BuildF(1f, 1f, 1f, pEasing.EaseType.easeOutSine, "ptuLocalScale", "ptcDestroy"));
    }
}
