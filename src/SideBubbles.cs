/*
 * Scales a particle system's emission with device shake. It reads the gyro's user acceleration
 * and, when that reports zero, falls back to the accelerometer magnitude minus 1g.
 */
using UnityEngine;

public class SideBubbles : MonoBehaviour 
{
	public ParticleSystem ps;

	public ParticleSystem psLeft;
	public ParticleSystem psRight;
	public ParticleSystem psTop;
	public ParticleSystem psBot;
	
	void FixedUpdate() 
	{
		float threshold = 0.3f;
		float max = 5.0f;
		float maxEmit = 250.0f;

		float value = Input.gyro.userAcceleration.magnitude;
		if (value == 0.0f) value = Input.acceleration.magnitude - 1.0f;

		ps.emissionRate = getEmissionRate(value, threshold, max, maxEmit);
	}

	float getEmissionRate(float axis, float threshold, float max, float maxEmission)
	{
		if (axis < threshold)
		{
			return 0.0f;
		}

		// Maps threshold..max linearly onto 0..maxEmission; for example, 2.65 with 0.3 and 5 gives
		// 0.5, which is 125 particles per second.
		axis = ((Mathf.Clamp(axis, threshold, max) - threshold) / (max - threshold));

		return axis * maxEmission;
	}
}
