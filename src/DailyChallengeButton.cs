/*
 * Map button for the daily challenge: Init picks one of four states from GameManager's challenge,
 * and Update keeps a countdown current while it runs. A challenge not yet started shows the plain
 * icon with an exclamation mark. A running, unexpired challenge that is complete shows the done
 * icon, while one still in progress shows the plain icon with a time-left label. When the deadline
 * passes, onUpdate marks an unfinished challenge done, saves it and hides the button. showIcon and
 * hideIcon only fade the parts and track visibility.
 */
using UnityEngine;

public class DailyChallengeButton : SafeEventListener
{
	public tk2dSprite mainIcon;
	public tk2dSprite exclamationMark;
	public tk2dBaseSprite timeLeft;
	public tk2dTextMesh timeLeftText;
	
	/// <summary>
	/// isAnimated keeps GiftIconAnimator.Animate from being started again on repeated Init calls.
	/// </summary>
	protected bool isAnimated;
	/// <summary>
	/// isRunning decides whether onUpdate does any work each frame.
	/// </summary>
	protected bool isRunning;
	protected bool isShown = true;

	void Start()
	{
		this.mainIcon.Enabled = false;
		this.exclamationMark.Enabled = false;
		Utils.ObjectActive(this.timeLeft.gameObject, false);
	}
	
	public bool isVisible()
	{
		return this.isShown;
	}
	
	protected void stopAnim()
	{
		pTween.Stop(this.mainIcon.gameObject);
		pTween.Stop(this.exclamationMark.gameObject);
		pTween.Stop(this.timeLeft.gameObject);
		pTween.Stop(this.timeLeftText.gameObject);
	}

	public void showIcon()
	{
		Utils.DebugLog("ShowIcon");
		
		this.stopAnim();
		
		float showTime = 1.0f;
		
		// Every part fades from the main icon's current alpha, so all four move in step.
		pTween.AddTween(this.mainIcon.gameObject, pTweenParams.BuildF( this.mainIcon.Alpha, 1, showTime, pEasing.EaseType.easeOutSine, "ptuSpriteAlpha"));
		pTween.AddTween(this.exclamationMark.gameObject, pTweenParams.BuildF( this.mainIcon.Alpha, 1, showTime, pEasing.EaseType.easeOutSine, "ptuSpriteAlpha"));
		pTween.AddTween(this.timeLeft.gameObject, pTweenParams.BuildF( this.mainIcon.Alpha, 1, showTime, pEasing.EaseType.easeOutSine, "ptuSpriteAlpha"));
		pTween.AddTween(this.timeLeftText.gameObject, pTweenParams.BuildF( this.mainIcon.Alpha, 1, showTime, pEasing.EaseType.easeOutSine, "ptuTextAlpha"));
			
		this.isShown = true;
	}
	
	public void hideIcon()
	{
		Utils.DebugLog("HideIcon");
		
		this.stopAnim();
		
		// Hiding is quicker than showing: 0.15 seconds against 1 second.
		float hideTime = 0.15f;
		
		pTween.AddTween(this.mainIcon.gameObject, pTweenParams.BuildF( this.mainIcon.Alpha, 0, hideTime, pEasing.EaseType.easeOutSine, "ptuSpriteAlpha"));
		pTween.AddTween(this.exclamationMark.gameObject, pTweenParams.BuildF( this.mainIcon.Alpha, 0, hideTime, pEasing.EaseType.easeOutSine, "ptuSpriteAlpha"));
		pTween.AddTween(this.timeLeft.gameObject, pTweenParams.BuildF( this.mainIcon.Alpha, 0, hideTime, pEasing.EaseType.easeOutSine, "ptuSpriteAlpha"));
		pTween.AddTween(this.timeLeftText.gameObject, pTweenParams.BuildF( this.mainIcon.Alpha, 0, hideTime, pEasing.EaseType.easeOutSine, "ptuTextAlpha"));
			
		
		this.isShown = false;
	}
	
	public void Init()
	{
		// Order matters: the complete-and-running case is tested before the general running case,
		// which would otherwise match it too.
		if (GameManager.Instance.Challenge != null && ! GameManager.Instance.Challenge.isRunning)
		{
			this.mainIcon.Enabled = true;
			this.exclamationMark.Enabled = true;
			if (! this.isAnimated)
			{
				this.isAnimated = true;
				GiftIconAnimator.Animate(this.mainIcon.gameObject);
			}
			
			Utils.ObjectActive(this.timeLeft.gameObject, false);
			this.isRunning = false;
			
			this.mainIcon.SetSprite("daily_challenge_icon");
		}
		else if (GameManager.Instance.Challenge != null && GameManager.Instance.Challenge.isRunning && ! GameManager.Instance.Challenge.isDone && GameManager.Instance.Challenge.IsComplete() && GameManager.Instance.Challenge.validTo > Utils.GetUnixTimestamp() )
		{
			this.mainIcon.Enabled = true;
			this.exclamationMark.Enabled = true;
			if (! this.isAnimated)
			{
				this.isAnimated = true;
				GiftIconAnimator.Animate(this.mainIcon.gameObject);
			}
			
			Utils.ObjectActive(this.timeLeft.gameObject, true);
			this.isRunning = true;
			
			// onUpdate runs straight away so the label shows the time left before the first
			// Update.
			this.onUpdate();
			
			this.mainIcon.SetSprite("daily_challenge_done");
		}
		else if (GameManager.Instance.Challenge != null && GameManager.Instance.Challenge.isRunning && ! GameManager.Instance.Challenge.isDone && GameManager.Instance.Challenge.validTo > Utils.GetUnixTimestamp() )
		{
			this.mainIcon.Enabled = true;
			this.exclamationMark.Enabled = false;
			this.isAnimated = false;
			GiftIconAnimator.Stop(this.mainIcon.gameObject);
			
			this.isRunning = true;
			
			Utils.ObjectActive(this.timeLeft.gameObject, true);
			
			this.onUpdate();
			
			this.mainIcon.SetSprite("daily_challenge_icon");
		}
		else
		{
			// No challenge, or a running one that is done or past validTo, hides everything and
			// stops the per-frame countdown.
			this.mainIcon.Enabled = false;
			this.exclamationMark.Enabled = false;
			this.isAnimated = false;
			GiftIconAnimator.Stop(this.mainIcon.gameObject);
			this.isRunning = false;
			Utils.ObjectActive(this.timeLeft.gameObject, false);
		}
	}
	
	private void Update()
	{
		this.onUpdate();
	}
	
	private void onUpdate()
	{
		if (this.isRunning)
		{
			int now = Utils.GetUnixTimestamp();
			if (GameManager.Instance.Challenge != null && GameManager.Instance.Challenge.isRunning && ! GameManager.Instance.Challenge.isDone && GameManager.Instance.Challenge.validTo > now )
			{
				// secsLeft is the gap in seconds, e.g. a validTo 3725 above now gives 3725, which
				// is passed to FormatTimeLeftHMS.
				int secsLeft = GameManager.Instance.Challenge.validTo - now;
				
				if (GameManager.Instance.Challenge.IsComplete())
				{
					this.timeLeftText.Text = T._("Done!");
				}
				else
				{
					this.timeLeftText.Text = Utils.FormatTimeLeftHMS(secsLeft);
				}
			}
			else if (GameManager.Instance.Challenge != null && GameManager.Instance.Challenge.isRunning && ! GameManager.Instance.Challenge.isDone && GameManager.Instance.Challenge.validTo <= now )
			{
				Utils.DebugLog( "Stopping running: %d vs %d", GameManager.Instance.Challenge.validTo, now );
				
				// A challenge that expires while complete is not marked done here; only an
				// incomplete one is flagged and saved through UpdateDailyChallenge. Either way the
				// button hides and stops updating.
				if (! GameManager.Instance.Challenge.IsComplete())
				{
					GameManager.Instance.Challenge.isDone = true;
					GameManager.Instance.UpdateDailyChallenge();
				}
				
				this.isRunning = false;
				this.mainIcon.Enabled = false;
				this.exclamationMark.Enabled = false;
				this.isAnimated = false;
				GiftIconAnimator.Stop(this.mainIcon.gameObject);
				Utils.ObjectActive(this.timeLeft.gameObject, false);
			}
		}
	}
}
