/*
 * Plays a large powerup icon's entrance and exit. Init builds the icon under cont, and Show scales
 * and spins it in, shakes, and reports the id through the callback. One of the Hide methods then
 * shrinks the object or flies it away before it is destroyed. The path and fishhook hides replace
 * the stored callback with the one they are given.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PowerupContScript : MonoBehaviour
{
	public tk2dSprite bgSprite;
	public GameObject cont;
	public ParticleSystem particleSystem;
	public ParticleSystem particleSystemTrail;
	
	private int powerupId;
	private Action<int> callback;
	
	private GameObject shakeCont;
	
	private GameObject powerupObj;
	
	public void Init(int powerupId, Action<int> callback, GameObject shakeCont)
	{
		// The icon sits at local z -100 inside cont and is the object that HideFishhooks later
		// clones.
		GameObject gui = Instantiate(Resources.Load(GameUtils.GetBigPowerup(powerupId))) as GameObject;
		gui.transform.parent = cont.transform;
		gui.transform.localPosition = new Vector3(0, 0, -100);
		
		powerupObj = gui;
		
		this.powerupId = powerupId;
		this.callback = callback;
		this.shakeCont = shakeCont;
		
		particleSystem.Stop();
	}
	
	public void Show()
	{
		float time = 10;
		
		pQueue queue = pQueue.AddQueue(bgSprite.gameObject, true);
		queue.AddTween(bgSprite.gameObject, pTweenParams.BuildF(0, 360, time, pEasing.EaseType.linear, "ptuLocalRotationZ", null), time);
		
		bgSprite.transform.localScale = Vector3.zero;
		float scaleTime = 0.4f;
		
		// The waits after each step are 0, 0.2 s (0.4 − 0.2) and 0, so the background grows along
		// with cont. The particles, shake and impact sound come 0.2 s in, and the callback follows
		// one second after them.
		queue = pQueue.AddQueue(gameObject, false);
		queue.AddTween(cont, pTweenParams.BuildF(5, 1, scaleTime, pEasing.EaseType.easeOutSine, "ptuLocalScale", null), 0);
		queue.AddTween(bgSprite.gameObject, pTweenParams.BuildF(0, 1, scaleTime, pEasing.EaseType.easeOutSine, "ptuLocalScale", null), scaleTime - 0.2f);
		
		queue.AddFunction(()=>{
			particleSystem.Play();
			ObjectShake.AddShake(gameObject, 0.025f, 0.75f);
			ObjectShake.AddShake(shakeCont, 0.01f, 0.75f);
			AudioMgr.Instance.PlaySound("impact");
		}, 0);
		
		queue.AddDelay(1);
		queue.AddFunction(()=>{
			callback(powerupId);
		}, 0);
	}
	
	public void Hide()
	{
		float time = 0.5f;
		
		pTween.AddTween(bgSprite.gameObject, pTweenParams.BuildF(1, 0, time, pEasing.EaseType.easeOutSine, "ptuLocalScale", null));
		pTween.AddTween(gameObject, pTweenParams.BuildF(1, 0, time, pEasing.EaseType.easeOutSine, "ptuLocalScale", "ptcDestroy"));
	}
	
	public void Hide(float duration, float targetScale, List<Vector3> path, Action<int> callback)
	{
		particleSystemTrail.enableEmission = true;
		particleSystemTrail.Play();
		
		float time = 0.5f;
		
		pTween.AddTween(bgSprite.gameObject, pTweenParams.BuildF(1, 0, time, pEasing.EaseType.easeOutSine, "ptuLocalScale", null));
		
		// Moves along path and scales to targetScale over the same duration; the scale tween names
		// onHide, which reports the id and destroys this object.
		pTween.AddTween(gameObject, pTweenParams.Build(path, 50, duration, pEasing.EaseType.easeInOutSine, "ptuPosition"));
		pTween.AddTween(gameObject, pTweenParams.BuildF(1, targetScale, duration, pEasing.EaseType.easeOutSine, "ptuLocalScale", "onHide"));
		
		this.callback = callback;
	}
	
	public void HideFishhooks(Vector3 currentPos, Vector3 midPos, List<Vector3> targetPos, Action<int> callback)
	{
		float time = 1.5f;
		
		float scale = 0.4f;
		
		// The original icon is the first entry, so targetPos.Count - 1 copies are made; with three
		// targets, two clones join it and each icon gets one target.
		List<GameObject> clones = new List<GameObject>(){powerupObj};
		
		for (int i = 0, cnt = targetPos.Count-1; i < cnt; i++) {
			
			GameObject gui = Instantiate(powerupObj) as GameObject;
			gui.transform.parent = cont.transform;
			gui.transform.localPosition = new Vector3(0, 0, -100);
			
			clones.Add(gui);
		}
		
		float bgTime = 0.5f;
		
		pTween.AddTween(bgSprite.gameObject, pTweenParams.BuildF(1, 0, bgTime, pEasing.EaseType.easeOutSine, "ptuLocalScale", null));
		
		for (int i = 0; i < targetPos.Count; i++) {
			
			Vector3 target = targetPos[i];
			GameObject gui = clones[i];
			
			pQueue queue = pQueue.AddQueue(gui, false);
			// Each icon flies from currentPos through midPos, then passes 60 units below its
			// target and ends 60 units above it.
			queue.AddTween(gui, pTweenParams.Build(new List<Vector3>(){currentPos, midPos, (target + new Vector3(0, -60, 0)), (target + new Vector3(0, 60, 0))}, 10, time, pEasing.EaseType.easeInOutSine, "ptuPosition"), 0);
			queue.AddTween(gui, pTweenParams.BuildF(1, scale, time, pEasing.EaseType.easeOutSine, "ptuLocalScale", null), 1.3f);
			
			tk2dSprite sprite = gui.GetComponentInChildren<tk2dSprite>();
			if (sprite != null) {
				queue.AddTween(sprite.gameObject, pTweenParams.BuildF(1, 0, 0.2f, pEasing.EaseType.easeOutSine, "ptuSpriteAlpha"), 0.0f);
			}
		}
		
		this.callback = callback;
		
		pQueue q = pQueue.AddQueue(gameObject, false);
		// The callback fires 1.2 s in (1.5 − 0.3), and the object is destroyed 0.4 s after that.
		q.AddDelay(time - 0.3f);
		q.AddFunction(() =>{
			callback(powerupId);
		}, 0.4f);
		q.AddFunction(() =>{
			Destroy(gameObject);
		}, 0);
	}
	
	private void onHide()
	{
		callback(powerupId);
		Destroy(gameObject);
	}
}
