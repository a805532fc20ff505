using UnityEngine;
using System.Collections;

[AddComponentMenu("2D Toolkit/UI/tk2dUIButtonTweenOver")]

public class tk2dUIButtonTweenOver : tk2dUIBaseItemControl
{
	/// <summary>
	/// Captured in Awake as the rest scale. Every reset returns here, and so does the up tween when
	/// the idle effect is off.
	/// </summary>
	private Vector3 onUpScale;
	public bool idleEffect;
	public bool useOnReleaseInsteadOfOnUp;
	
	private bool isDown;
	private bool internalTweenInProgress;
	
	protected delegate Vector3 ScaleCallback();
	private ScaleCallback tweenTargetScale;
	private float tweenTimeElapsed;
	
	protected bool isVisible;
	
	// how long the idle effect should take
	public float idleDuration = 1f;
	// how small the button should scale to
	public float easeIdleMin = 0.95f;
	// how large the button should scale to
	public float easeIdleMax = 1.05f;
	
	// how small the button should scale to on pressed
	public Vector3 onDownScale = new Vector3(0.9f, 0.9f, 0.9f);
	// how long the effect lasts
	public float tweenDuration = 0.4f;
	// where the scale should start from, one is default
	private Vector3 tweenStartingScale = Vector3.one;
	// ease for the tap event
	pEasing.EasingMethod ease = pEasing.GetEasingMethod(pEasing.EaseType.easeOutBounce5);
	// ease for the idle event
	pEasing.EasingMethod easeIdle = pEasing.GetEasingMethod(pEasing.EaseType.easeInOutSine);
	
	/// <summary>
	/// Setting this while not pressed snaps back to the rest scale, so an idle pulse does not
	/// freeze part-way.
	/// </summary>
	public bool IdleEffect
	{
		get { return idleEffect; }
		set {
			idleEffect = value;
			if (!isDown)
			{
				transform.localScale = onUpScale;
			}
		}
	}
	
	public bool UseOnReleaseInsteadOfOnUp
	{
		get 
		{ 
			return useOnReleaseInsteadOfOnUp; 
		}
	}

	/// <summary>
	/// Whatever scale the object has at this point becomes the rest scale.
	/// </summary>
	void Awake()
	{
		onUpScale = transform.localScale;
	}
	
	void OnBecameVisible()
	{
		isVisible = true;
	}
	
	void OnBecameInvisible()
	{
		isVisible = false;
	}
	
	// constantly scales the object up to the maximum and down to the minimum
	void Update() 
	{		
		// The idle pulse gives way to a press and to a running tween. It only runs while a
		// renderer on this same object is visible.
		if (isVisible == true && idleEffect == true && isDown == false && internalTweenInProgress == false)
		{
			transform.localScale = getCurrentIdleValue();
		}
	}
	
	/// <summary>
	/// Triangle wave with period idleDuration. With idleDuration 1, times 0.25 and 0.75 both give
	/// 0.5. X and Y are eased in opposite directions, so the button squashes and stretches; Z stays
	/// at 1.
	/// </summary>
	Vector3 getCurrentIdleValue()
	{
		// seed counts from 0-1
		float seed = Mathf.Repeat(Time.realtimeSinceStartup/idleDuration,1);
		// make sure we go from 0-2
		seed *= 2;
		// now flip the value back towards zero when we get to one
		if (seed > 1)
		{
			seed = 2-seed;
		}
		// now we have a value between 0 and 1, we inverse the easing variables to make the button scale down and up
		return new Vector3(easeIdle.GetValue(easeIdleMin, easeIdleMax, seed), easeIdle.GetValue(easeIdleMax, easeIdleMin, seed), 1f);
	}
	
	/// <summary>
	/// ButtonUp hooks to OnRelease or OnOut by the flag at enable time, and OnDisable unhooks by
	/// the flag at disable time, so the flag must not change in between. Hovering (OnOver)
	/// simulates a click.
	/// </summary>
	void OnEnable()
	{
		if (uiItem)
		{
			uiItem.OnDown += ButtonDown;
			if (useOnReleaseInsteadOfOnUp)
			{
				uiItem.OnRelease += ButtonUp;
			}
			else
			{
				uiItem.OnOut += ButtonUp;
			}
			uiItem.OnOver += ButtonClick;
		}
		
		// Clears any tween state left over from before the disable.
		internalTweenInProgress = false;
		tweenTimeElapsed = 0f;
		isDown = false;
		transform.localScale = onUpScale;        
	}
	
	void OnDisable()
	{
		isDown = false;
		
		if (uiItem)
		{
			uiItem.OnDown -= ButtonDown;
			if (useOnReleaseInsteadOfOnUp)
			{
				uiItem.OnRelease -= ButtonUp;
			}
			else
			{
				uiItem.OnOut -= ButtonUp;
			}
			uiItem.OnOver -= ButtonClick;
		}
	}
	
	void ButtonClick()
	{
		uiItem.SimulateClick();
	}
	
	void ButtonDown()
	{
		isDown = true;
		
		if (tweenDuration <= 0f) 
		{
			transform.localScale = onDownScale;
		}
		else
		{
			transform.localScale = onUpScale;
			tweenTargetScale = targetScaleDown;
        	tweenStartingScale = transform.localScale;
			tweenTimeElapsed = 0f;
			
			if (!internalTweenInProgress)
			{
            	StartCoroutine(ScaleTween());
            	internalTweenInProgress = true;
			}
		}
	}
	
	/// <summary>
	/// With tweenDuration 0 or less the scale snaps. Otherwise a running tween is retargeted from
	/// the current scale instead of a second one being started.
	/// </summary>
	void ButtonUp()
	{
		isDown = false;
		
		if (tweenDuration <= 0f) 
		{
			transform.localScale = onUpScale;
			isDown = false;
			Utils.DebugLog("isDown = false ButtonUp");
		}
		else
		{
			tweenTargetScale = targetScaleUp;
        	tweenStartingScale = transform.localScale;
			tweenTimeElapsed = 0f;

			if (!internalTweenInProgress)
			{
            	StartCoroutine(ScaleTween());
            	internalTweenInProgress = true;
			}
		}
	}
	
	Vector3 targetScaleDown()
	{
		return onDownScale;
	}
	
	/// <summary>
	/// With the idle effect on, the up tween chases the live idle value, so the pulse picks up
	/// again without a jump.
	/// </summary>
	Vector3 targetScaleUp()
	{
		return (idleEffect) ? getCurrentIdleValue() : onUpScale;
	}

    /// <summary>
    /// Only one runs at a time. Start scale, target and elapsed time are read every frame, so
    /// ButtonDown and ButtonUp can redirect it mid-flight. Time advances by tk2dUITime.deltaTime.
    /// </summary>
    IEnumerator ScaleTween()
    {
        tweenTimeElapsed = 0f;
        while (tweenTimeElapsed < tweenDuration)
        {
            // Get the transition proportion
        	float val = tweenTimeElapsed / tweenDuration;
        	
			
			// find out what our proportion is
        	float easedVal = ease.GetValue(0f, 1f, val);
        	
            transform.localScale = tweenStartingScale + (tweenTargetScale() - tweenStartingScale) * easedVal;

            yield return null;
            tweenTimeElapsed += tk2dUITime.deltaTime;
        }
        // Ends exactly on the target and lets Update resume the idle pulse.
        transform.localScale = tweenTargetScale();
        internalTweenInProgress = false;
    }

	public void InternalSetUseOnReleaseInsteadOfOnUp(bool state)
	{
		useOnReleaseInsteadOfOnUp = state;
	}
}
