using UnityEngine;

/// <summary>
/// Glowing particle trigger of a special effect: it waits on the tile where the chain reached the
/// effect's length, then flies to the tile that gets the effect. The board takes the pooled ones
/// from ObjectPool and they go back there.
/// </summary>
public class EffectTriggerScript : MonoBehaviour
{
	// Chain length that made this trigger (AddEffectInfo.fromLength).
	public int index;

	/// <summary>
	/// objectId and objectParam name the piece the trigger sits on (-1 for none); only the colour
	/// changes the look.
	/// </summary>
	public void SetColor(Color c, int objectId, int objectParam)
	{
		foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
		{
			ps.startColor = c;
			ps.enableEmission = true;
			ps.Play();
		}
		foreach (tk2dBaseSprite sprite in GetComponentsInChildren<tk2dBaseSprite>())
		{
			sprite.color = c;
		}
	}

	/// <summary>
	/// Drops any wandering or flying tween and returns the trigger to the pool.
	/// </summary>
	public void Hide()
	{
		pQueue.Stop(gameObject);
		pTween.Stop(gameObject);
		ObjectPool.Instance.Reclaim(gameObject);
	}

	/// <summary>
	/// The final splash lets the particles die out where the trigger landed.
	/// </summary>
	public void StopEmission()
	{
		foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
		{
			ps.enableEmission = false;
		}
	}

	/// <summary>
	/// Completion message of the fly-to-tile tween (GameBoard.moveTriggerTo).
	/// </summary>
	void ptcSoundAndDestroy()
	{
		AudioMgr.Instance.PlaySound("flashy_drop");
		ObjectPool.Instance.Reclaim(gameObject);
	}
}
