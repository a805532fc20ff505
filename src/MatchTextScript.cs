/*
 * Plays a match-text popup when a "Show" window event arrives with an effect id. It sets the
 * sprite "match_text" plus the id and spawns the matching particle prefab. That effect is swept
 * from the sprite's left edge to its right edge. Meanwhile the sprite grows, holds and shrinks,
 * after which the particle object is destroyed. A voice clip for the id is played, alternating
 * between two variants.
 */
using System.Collections.Generic;
using UnityEngine;
 
public class MatchTextScript : SafeEventListener
{
	public tk2dSprite matchTextSprite;
	public GameObject matchEffectCont;
 
	protected Dictionary<int, int> voiceSeeds = new Dictionary<int, int>();
 
	private void Awake()
	{
		matchTextSprite.Enabled = false;
 
		// Ids 1 to 6 get a random starting counter, so which of the two clips plays first can
		// differ between sessions.
		for (int i = 1; i <= 6; i++)
		{
			voiceSeeds[i] = Utils.GetRandomInt(0, 2);
		}
 
		EventManager.Instance.AddListener(this, "WindowEvent");
	}
 
	protected override void HandleEvent(IEvent e)
	{
		WindowEvent we = (WindowEvent) e;
		
		if (we.name.Equals(name) && we.action.Equals("Show"))
		{
			int effectId = we.param;
 
			initEffect(effectId);
		}
	}
 
	protected float getSpriteWidth()
	{
		// Measures the sprite as the spread of its vertex x positions times the sprite's x scale.
		// Min and max start at 0, so the origin is always inside the range. For example, positions
		// from -1 to 3 at scale 2 give -2 and 6, a width of 8.
		tk2dSpriteDefinition def = matchTextSprite.Collection.spriteDefinitions[matchTextSprite.spriteId];
		float minX = 0;
		float maxX = 0;
		for (int i = 0; i < def.positions.Length; i++)
		{
			float posX = def.positions[i].x * matchTextSprite.scale.x;
			minX = Mathf.Min(minX, posX);
			maxX = Mathf.Max(maxX, posX);
		}
		return Mathf.Abs(maxX-minX);
	}
 
	protected void initEffect(int effectId)
	{
		float growTime = 0.3f;
		float holdTime = 0.7f;
		float shrinkTime = 0.2f;
 
		matchTextSprite.Enabled = true;
		matchTextSprite.SetSprite("match_text"+effectId);
		// The sprite starts at scale 0 so the grow tween can bring it in from nothing.
		matchTextSprite.transform.localScale = Vector3.zero;
 
		float spriteWidth = getSpriteWidth();
		// The particles travel from -totalOffset to +totalOffset, which is the full sprite width
		// centred on the container.
		float totalOffset = spriteWidth/2;
		float effectTime = 0.5f;
 
		GameObject psObj = Instantiate(Resources.Load("MatchTextEffect"+effectId)) as GameObject;
		psObj.transform.parent = matchEffectCont.transform;
		psObj.transform.localPosition = new Vector3(-totalOffset, 0, 0);
 
		psObj.GetComponent<ParticleSystem>().Play();
 
		pQueue queue = pQueue.AddQueue (matchTextSprite.gameObject, false);
		queue.AddTween(psObj, pTweenParams.Build3(new Vector3(-totalOffset, 0, 0), new Vector3(totalOffset, 0, 0), effectTime, pEasing.EaseType.linear, "ptuLocalPosition"), effectTime);
		queue.AddFunction(delegate {
			// Emission is switched off after the sweep; the object itself is destroyed by the
			// second queue once the shrink finishes.
			psObj.GetComponent<ParticleSystem>().emissionRate = 0;
			psObj.GetComponent<ParticleSystem>().enableEmission = false;
		}, 3);
 
		queue = pQueue.AddQueue (matchTextSprite.gameObject, false);
		queue.AddTween(matchTextSprite.gameObject, pTweenParams.BuildF(0, 1, growTime, pEasing.EaseType.easeOutSine, "ptuLocalScale"), growTime);
		queue.AddTween(matchTextSprite.gameObject, pTweenParams.BuildF(1, 1.1f, holdTime, pEasing.EaseType.linear, "ptuLocalScale"), holdTime);
		queue.AddTween(matchTextSprite.gameObject, pTweenParams.BuildF(1.1f, 0, shrinkTime, pEasing.EaseType.easeInSine, "ptuLocalScale", "ptcSpriteHide"), 0);
		queue.AddFunction(delegate {
			Destroy(psObj);
		}, 0);
 
		// Ids outside 1 to 6 get a counter of 0 on first use, so their first clip is number 1.
		if (!voiceSeeds.ContainsKey(effectId))
		{
			voiceSeeds[effectId] = 0;
		}
		// Post-increment then modulo 2 plus 1 alternates the clip: counter 0 gives 1, 1 gives 2, 2
		// gives 1 again.
		int voiceNum = voiceSeeds[effectId]++ % 2 + 1;
		AudioMgr.Instance.PlaySound(Sprintf.s("match%d_%d", effectId, voiceNum), 1);
	}
}
