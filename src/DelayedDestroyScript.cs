/*
 * Destroys the host GameObject once a delay, counted down by frame time in Update, runs out. A
 * delay of zero or less destroys it immediately.
 */
using UnityEngine;

public class DelayedDestroyScript : MonoBehaviour
{
	protected float delay;

	public static void AddDestroy(GameObject gameObject, float delay)
	{
		gameObject.AddComponent<DelayedDestroyScript>().AddDestroy(delay);
	}

	public void AddDestroy(float delay)
	{
		this.delay = delay;
		if (delay <= 0f)
			Destroy(gameObject);
	}
	
	void Update()
	{
		delay -= Time.deltaTime;
		if(delay <= 0)
			Destroy(gameObject);
	}

}
