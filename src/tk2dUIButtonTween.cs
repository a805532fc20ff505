using UnityEngine;
using System.Collections;

/// <summary>
/// Attached to UI buttons providing button juice.
/// Note that the default box collider on a button affects the box derived for this sprite.
/// localScale is applied to this transform, so be mindful when attaching &amp; using a tk2dBaseSprite as well.
/// </summary>
[AddComponentMenu("2D Toolkit/UI/tk2dUIButtonTween")]
public class tk2dUIButtonTween : tk2dUIBaseItemControl
{
    protected delegate Vector3 ScaleCallback();

    private Vector3 onUpScale;               //the scale of the button when not pressed
    public float idleDuration = 1;         //the time to animate a loop before y axis is reset and animation restarted
	public float easeIdleMin = 0.95f;
	public float easeIdleMax = 1.05f;

    public bool idleEffect = false;                 //is the idle effect enabled?

    public bool useOnReleaseInsteadOfOnUp = false; //when scaling up, should the button do so on release or when the button is raised?

    public Vector3 onDownScale = new Vector3(0.9f, 0.9f, 0.9f);
    
    public float tweenDuration = 0.4f;
    
    private Vector3 tweenStartingScale = Vector3.one;
    private bool isDown = false;                    //are we pushing down this 2d button?
    private bool internalTweenInProgress = false;

    private ScaleCallback tweenTargetScale;
    private float tweenTimeElapsed = 0.0f;
    
    /// <summary>
    /// Press and release use a bounce curve; the idle breathing uses a sine in-out.
    /// </summary>
    private pEasing.EasingMethod ease = pEasing.GetEasingMethod(pEasing.EaseType.easeOutBounce5);
    private pEasing.EasingMethod easeIdle = pEasing.GetEasingMethod(pEasing.EaseType.easeInOutSine);
    
	protected bool isVisible = false;

    /// <summary>
    /// Returns whether the idle effect is active or not.
    /// </summary>
    public bool IdleEffect { get { return idleEffect; } set { 
		idleEffect = value;

		// Not applied while pressed, so a pressed button keeps its down scale.
		if(!isDown) { 
			this.gameObject.transform.localScale = targetScaleUp(); 
		}
	} }


    /// <summary>
    /// Returns whether the button should use ButtonUp event or the ButtonRelease one to trigger the scale up effect.
    /// </summary>
    public bool UseOnReleaseInsteadOfOnUp { get { return useOnReleaseInsteadOfOnUp; } }

	private void Awake()
	{
		//cache his original values for up/off
		onUpScale = this.gameObject.transform.localScale;
	}

	// Turn idle animations on while we're visible
	public void OnVisible() { OnBecameVisible(); }
    public void OnInvisible() { OnBecameInvisible(); }
	private void OnBecameVisible() { isVisible = true;  }
	private void OnBecameInvisible() { isVisible = false; }


	void Update () {
		// if the idle effect is on and we're not in tween, apply the idle correction
		if(isVisible && idleEffect && !isDown && !internalTweenInProgress) {
			gameObject.transform.localScale = getCurrentIdleValue();
		}
	}

	/// <summary>
	///  Gets the scale value depending on where we are in the idle function.
	/// </summary>
	Vector3 getCurrentIdleValue() {
		// calc where we are in the cycle by evening modding the time by duration.
		float idleCycle 	= Mathf.Repeat( Time.realtimeSinceStartup / idleDuration, 1 ) ;

		//in ping/pong mode we used to use our half once, which meant we used a vale as we went away but never as we came back
		// multipying by 2 makes it correct 
		idleCycle *= 2;

		// simple ping/pong modding
		bool shouldReverse 	= idleCycle > 1;
		// e.g. a phase of 0.7 doubles to 1.4 and reflects to 0.6, so the second half of the cycle
		// runs back down.
		if(shouldReverse) idleCycle = 2 - idleCycle;

		// get the value in the animation function 
		Vector3 idleScale 	= new Vector3(
			easeIdle.GetValue(easeIdleMin, easeIdleMax, idleCycle),
			easeIdle.GetValue(easeIdleMax, easeIdleMin, idleCycle),
			1 );

		return idleScale;
	}

    private void OnEnable()
    {
        if (uiItem)
        {
            uiItem.OnDown += ButtonDown;

            // Must mirror the choice in OnDisable; changing useOnReleaseInsteadOfOnUp while
            // enabled leaves the other handler attached.
            if (useOnReleaseInsteadOfOnUp)
            {
                uiItem.OnRelease += ButtonUp;
            }
            else
            {
                uiItem.OnUp += ButtonUp;
            }

            uiItem.OnClick += ButtonClick;
        }

        internalTweenInProgress = false;
        tweenTimeElapsed = 0.0f;
        isDown = false;

        // Re-enabling drops any tween in flight and restores the captured rest scale.
        transform.localScale = onUpScale;
    }

    private void OnDisable()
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
                uiItem.OnUp -= ButtonUp;
            }

            uiItem.OnClick -= ButtonClick;
        }
    }

    private void ButtonClick()
    {
        //do nothing
    }

    private void ButtonDown()
    {
        isDown = true;

        if (tweenDuration <= 0)
        {
            transform.localScale = onDownScale;
        }
        else
        {
            // Each press restarts from the rest scale so the bounce is the same every time.
            transform.localScale = onUpScale;
            
            tweenTargetScale = targetScaleDown;
            tweenStartingScale = transform.localScale;
            tweenTimeElapsed = 0.0f;
            
            // A running coroutine is reused: it reads the new start, target and reset elapsed time
            // on its next frame.
            if (!internalTweenInProgress)
            {
                StartCoroutine(ScaleTween());
                internalTweenInProgress = true;
            }
        }
    }

    private void ButtonUp()
    {
        isDown = false;

        if (tweenDuration <= 0)
        {
            transform.localScale = onUpScale;
            isDown = false;
        }
        else
        {
            tweenTargetScale = targetScaleUp;
            tweenStartingScale = transform.localScale;
            tweenTimeElapsed = 0.0f;

            if (!internalTweenInProgress)
            {
                StartCoroutine(ScaleTween());
                internalTweenInProgress = true;
            }
        }
    }

    private Vector3 targetScaleDown()
    {
        return onDownScale;
    }

    private Vector3 targetScaleUp()
    {
        // With the idle effect on, the release ends at the current idle scale so there is no jump
        // when Update resumes.
        return idleEffect ? getCurrentIdleValue() : onUpScale;
    }

    private IEnumerator ScaleTween()
    {
        tweenTimeElapsed = 0.0f;

        while(tweenTimeElapsed < tweenDuration)
        {
            float val = tweenTimeElapsed / tweenDuration;
            float easedVal = ease.GetValue(0, 1, val);
            
            // The target is a callback evaluated every frame because the idle target keeps moving.
            transform.localScale = tweenStartingScale + (tweenTargetScale() - tweenStartingScale) * easedVal;
            
            yield return null;
            
            // Uses tk2d UI time rather than Time.deltaTime.
            tweenTimeElapsed += tk2dUITime.deltaTime;
        }

        transform.localScale = tweenTargetScale();

        internalTweenInProgress = false;
    }

    /// <summary>
    /// This method overrides the normal behaviour as defined by useOnReleaseInsteadOfOnUp.
    /// </summary>
    /// <param name="state">Whether to use Offup or OnRelease.</param>
    public void InternalSetUseOnReleaseInsteadOfOnUp(bool state)
    {
        useOnReleaseInsteadOfOnUp = state;
    }
}
