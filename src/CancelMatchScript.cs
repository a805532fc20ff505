/*
 * Cancel-match button that scales in on a Show event and out on a Hide event addressed to its
 * object name, with its collider enabled only while it is shown. isShown guards each transition,
 * so repeated Shows or Hides do nothing, and CancelMatch triggers the board's pause only while the
 * button is shown.
 */
using System;
using UnityEngine;

public class CancelMatchScript : SafeEventListener
{
	public BoxCollider buttonCollider;
	
	private float ANIM_TIME_IN = 0.25f;
	private float ANIM_TIME_OUT = 0.25f;

	private bool isShown;

	
	private void Awake()
	{
		this.transform.localScale = Vector3.zero;
		
		EventManager.Instance.AddListener(this,"WindowEvent");
	}

	protected override void HandleEvent (IEvent e)
	{
		WindowEvent evt = (WindowEvent)e;
		if(evt.name.Equals(this.name))
		{
			if(evt.action.Equals("Show"))
			{
				Show();
			}
			else if(evt.action.Equals("Hide"))
			{
				Hide();
			}
		}
				
		
	}
	
	public void Show()
	{
		if (!this.isShown)
		{
			this.buttonCollider.enabled = true;
			
			pTween.Stop(this.gameObject);
			// Each tween starts from the current scale, so an interrupted hide reverses smoothly
			// from where it stopped.
			pTween.AddTween(this.gameObject, pTweenParams.BuildF( this.transform.localScale.x, 1, ANIM_TIME_IN, pEasing.EaseType.easeInSine, "ptuLocalScale"));
			
			this.isShown = true;
		}
	}
	
	public void Hide()
	{
		if (this.isShown)
		{
			this.buttonCollider.enabled = false;
			
			pTween.Stop(this.gameObject);
			pTween.AddTween(this.gameObject, pTweenParams.BuildF( this.transform.localScale.x, 0, ANIM_TIME_OUT, pEasing.EaseType.easeOutSine, "ptuLocalScale"));
			
			this.isShown = false;
		}
	}
	
	public void CancelMatch()
	{
		if (this.isShown)
			EventManager.Instance.TriggerEvent( new BoardEvent("OnPause", 0, null) );
	}
	
}
