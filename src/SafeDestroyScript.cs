using UnityEngine;

/// <summary>
/// Base of scripts with teardown work: Unity's OnDestroy reaches safeDestroy once.
/// </summary>
public class SafeDestroyScript : MonoBehaviour
{
	private bool destroyed;

	private void OnDestroy() {
		if (destroyed) {
			return;
		}
		destroyed = true;
		safeDestroy();
	}

	protected virtual void safeDestroy() {
	}
}
