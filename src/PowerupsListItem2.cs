/*
 * Variant of the powerup slot held by PowerupsListScript, adding a disabled look, a particle
 * highlight and a boolean result from Init. It reacts to WindowEvents addressed to its own
 * GameObject name and to powerup ValueUpdateEvents, which redraw the count badge. A click cancels
 * the highlight, then either opens the buy window or hands the id to the powerups bar.
 */
using UnityEngine;

public class PowerupsListItem2 : SafeEventListener {

    public int powerupId;
    public tk2dSlicedSprite backgroundSprite;
    public GameObject imageCont;
    public tk2dSprite lockedSprite;
    public tk2dSprite numberSprite;
    public tk2dTextMesh numberText;
    public ParticleSystem highlightPS;

    protected bool isEnabled = true;

    private void Awake () {
        EventManager.Instance.AddListener(this, "WindowEvent");
	    EventManager.Instance.AddListener(this, "ValueUpdateEvent");
    }

    protected override void HandleEvent (IEvent e) {
        if (e is WindowEvent) {
            WindowEvent evt = (WindowEvent)e;
            // Events are routed by GameObject name, so each slot needs a distinct name.
            if (evt.name.Equals(name)) {
                if (evt.action.Equals("Highlight")) {
                    if (isEnabled) {
                        highlightEnabled(true);
                    }
                    // The callback runs even for a disabled slot and passes false, so the caller
                    // learns whether a highlight was shown.
                    if (evt.callback != null) {
                        evt.callback(isEnabled);
                    }
                } else if (evt.action.Equals("Unhighlight")) {
                    if (isEnabled) {
                        highlightEnabled(false);
                    }
                }
            }
        } else if (e is ValueUpdateEvent) {
            ValueUpdateEvent evt = (ValueUpdateEvent)e;
            if (evt.type == ValueUpdateEvent.POWERUPS || evt.type == ValueUpdateEvent.ALL) {
                updatePowerup();
            }
        }
    }

    /// <summary>
    /// Turning the highlight off stops new particles at once but calls Stop only after 2 seconds,
    /// so particles already emitted play out; the timer is tied to this GameObject.
    /// </summary>
    protected void highlightEnabled (bool enable) {
        if (enable) {
            highlightPS.enableEmission = true;
            highlightPS.Play();
        } else {
            highlightPS.enableEmission = false;
            ThreadsafeTimer.Add(gameObject)
            .Later(2f, delegate (object obj) {
                 highlightPS.Stop();
            });
        }
    }

	/// <summary>
	/// Returns whether the slot is usable. An unavailable powerup gets a lock, a disabled
	/// background, no picture and no press tween, and its whole GameObject is deactivated.
	/// </summary>
	public bool Init (int levelId) {
        if (!GameUtils.IsPowerupEnabled(powerupId, levelId)) {
            isEnabled = false;
            Destroy(gameObject.GetComponent<tk2dUIButtonTween>());
            Utils.ObjectActive(imageCont, false);
            lockedSprite.Enabled = true;
            backgroundSprite.SetSprite("button_disabled");
            Utils.ObjectActive(gameObject, false);
        } else {
            backgroundSprite.SetSprite("button_normal");
            Utils.ObjectActive(imageCont, true);
            lockedSprite.Enabled = false;
        }
        // The badge is updated even after deactivation, so it is correct if the object is shown
        // again.
        updatePowerup();
        return isEnabled;
	}

    public void OnClick () {
        if (!isEnabled) {
            return;
        }

        highlightEnabled(false);

        PowerupData data = GameManager.Instance.GetPowerup(powerupId);
        if (data.amount == 0) {
            EventManager.Instance.QueueEvent(new WindowEvent("BuyPowerupWindow", "Show", powerupId));
        } else {
            EventManager.Instance.QueueEvent(new WindowEvent("PowerupsListBar", "Call", powerupId));
        }
    }

    protected void updatePowerup () {
        PowerupData powerup = GameManager.Instance.GetPowerup(powerupId);
        if (!isEnabled) {
            numberSprite.Enabled = false;
            numberText.Enabled = false;
        } else if (powerup.amount == 0) {
            numberSprite.Enabled = true;
            numberSprite.SetSprite("number_plus");
            numberText.Enabled = false;
        } else {
            numberSprite.Enabled = true;
            numberSprite.SetSprite("number");
            numberText.Enabled = true;
            numberText.Text = Sprintf.s("%d", powerup.amount);
        }
    }
}
