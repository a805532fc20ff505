using UnityEngine;

/// <summary>
/// Shakes an object's local position for a while, fading out. power is a share of the virtual
/// screen height (0.01 moves up to 1% of it).
/// </summary>
public class ObjectShake : MonoBehaviour
{
	protected float power;
	protected float time;
	protected float timeLeft;
	protected Vector3 offset = Vector3.zero;

	/// <summary>
	/// Each call adds its own component; shakes on one object add up, and each takes back only its
	/// own offset, so tweens on the same position keep working.
	/// </summary>
	public static void AddShake(GameObject gameObject, float power, float time)
	{
		ObjectShake shake = gameObject.AddComponent<ObjectShake>();
		shake.power = power * GUIManager.Instance.VirtualHeight;
		shake.time = time;
		shake.timeLeft = time;
	}

	private void Update()
	{
		transform.localPosition = transform.localPosition - offset;
		timeLeft -= Time.deltaTime;
		if (timeLeft <= 0)
		{
			Destroy(this);
			return;
		}
		float p = power * timeLeft / time;
		offset = new Vector3(Utils.GetRandomFloat(-p, p), Utils.GetRandomFloat(-p, p), 0);
		transform.localPosition = transform.localPosition + offset;
	}
}
