using UnityEngine;

/// <summary>
/// Destroys its object a given number of seconds after ScheduleDestroy.
/// </summary>
public class ScheduleDestroyScript : MonoBehaviour
{
	protected float timeLeft;

	public static void ScheduleDestroy(GameObject gameObject, float seconds)
	{
		gameObject.AddComponent<ScheduleDestroyScript>().timeLeft = seconds;
	}

	private void Update()
	{
		timeLeft -= Time.deltaTime;
		if (timeLeft <= 0)
			Destroy(gameObject);
	}
}
