/*
 * On start, plays the match particles and optionally the circle particles, then schedules this
 * effect object's destruction after 1.2 seconds.
 */
using UnityEngine;

public class MatchEffectScript : MonoBehaviour
{
	public ParticleSystem particleSystem;
    public ParticleSystem circleParticleSystem;
    public tk2dSprite circle1;
    public bool circleEnabled = true;

    void Start()
    {
        particleSystem.Play();
        if (circleEnabled)
        {
            circleParticleSystem.Play();
        }
        ScheduleDestroyScript.ScheduleDestroy(gameObject, 1.2f);
    }
}
