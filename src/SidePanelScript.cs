/*
 * Slides a panel between an off-screen start and its screen position using pTween, driven by Show,
 * Hide and IsShown WindowEvents addressed to its own name.
 */
using UnityEngine;

public enum ScreenPosition
{
	LEFT = 0, 
	RIGHT, 
	BOTTOM_LEFT, 
	BOTTOM_RIGHT, 
	UP, 
	DOWN
};

public class SidePanelScript : SafeEventListener
{
	public ScreenPosition position;
	public float height;

	private bool isShown = false;
	
	private Vector3 originalPositionShow;
	private Vector3 finalPosition;
	
	private float ANIM_TIME_IN = 0.5f;
	private float ANIM_TIME_OUT = 0.5f;

	// Use this for initialization
	void Awake() 
	{
		// Parks the panel far off-screen first; Show(false) below then snaps it to finalPosition,
		// so every panel starts visible.
		transform.localPosition = new Vector3(10000.0f, 10000.0f, transform.localPosition.z);

		finalPosition = GUIPosition.GetPosition(transform, position);
		// Computed from height; it is the spot the panel slides in from and back out to.
		originalPositionShow = GUIPosition.GetFinalPosition(transform, position, height, height);
		
		EventManager.Instance.AddListener(this, "WindowEvent");
		
		Show(false);
	}

	protected override void HandleEvent (IEvent e)
	{
		WindowEvent we = e as WindowEvent;
		if (we.name.Equals(this.name))
		{
			if (we.action.Equals("Show")) 
			{
				Show(we.animate);
			}
			else
			if (we.action.Equals("Hide")) 
			{
				Hide(we.animate);
			}
			else
			if (we.action.Equals("IsShown")) 
			{
				we.callback(isShown);
			}
		}
	}

	public void Show(bool animate = true)
	{
		if (animate)
		{
			if (!isShown)
			{
				// Stopping first keeps a running slide from competing with the new one when Show
				// and Hide alternate quickly.
				pTween.Stop(gameObject);

				pTween.AddTween(gameObject, pTweenParams.Build3(
					originalPositionShow,
					finalPosition,
					ANIM_TIME_IN,
					pEasing.EaseType.easeInSine,
					"ptuLocalPosition"));
				
				// isShown flips when the tween starts, not when it finishes, so IsShown reports
				// the target state.
				isShown = true;
			}
		}
		else
		{
			transform.localPosition = finalPosition;
			
			isShown = true;
		}
	}

	public void Hide(bool animate = true)
	{
		if (animate)
		{
			if (isShown)
			{
				pTween.Stop(gameObject);

				pTween.AddTween(gameObject, pTweenParams.Build3(
					finalPosition,
					originalPositionShow,
					ANIM_TIME_OUT,
					pEasing.EaseType.easeOutSine,
					"ptuLocalPosition"));

				isShown = false;
			}
		}
		else
		{
			transform.localPosition = originalPositionShow;
			
			isShown = false;
		}
	}
}
