using UnityEngine;

/// <summary>
/// Added to every board object in the final splash: the object speeds up toward the splash point
/// (world position) and is hidden when it gets there.
/// </summary>
public class FinalSplashItem : MonoBehaviour
{
	protected Vector3 target;
	protected float acceleration;
	protected float maxVelocity;
	protected float velocity;

	public void Init(Vector3 target, float acceleration, float maxVelocity)
	{
		this.target = target;
		this.acceleration = acceleration;
		this.maxVelocity = maxVelocity;
		velocity = 0;
	}

	private void Update()
	{
		velocity = Mathf.Min(velocity + acceleration * Time.deltaTime, maxVelocity);
		Vector3 diff = target - transform.position;
		float step = velocity * Time.deltaTime;
		if (step >= diff.magnitude)
		{
			transform.position = target;
			Utils.ObjectActive(gameObject, false);
		}
		else
		{
			transform.position = transform.position + diff * (step / diff.magnitude);
		}
	}
}
