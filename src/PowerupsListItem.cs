/*
 * Shows one powerup slot for a level: a frame, the powerup's picture, and a badge with the owned
 * count or a plus sign. Init decides whether the slot is usable, and each powerup ValueUpdateEvent
 * redraws the badge from GameManager's data. A click either opens the buy window or asks the
 * powerups bar to use the powerup.
 */
using UnityEngine;

public class PowerupsListItem : SafeEventListener {

    public int powerupId;
    public tk2dSprite lockedSprite;
    public tk2dSprite numberSprite;
    public tk2dTextMesh numberText;
    public GameObject imageCont;
    public float imageScale;

    /// <summary>
    /// Stays true until Init finds the powerup unavailable for the level; both the click handler
    /// and the badge logic read it.
    /// </summary>
    protected bool isEnabled = true;

    private void Awake () {
	    EventManager.Instance.AddListener(this, "ValueUpdateEvent");
    }

    protected override void HandleEvent (IEvent e) {
        if (e is ValueUpdateEvent) {
            ValueUpdateEvent evt = (ValueUpdateEvent)e;
            if (evt.type == ValueUpdateEvent.POWERUPS || evt.type == ValueUpdateEvent.ALL) {
                updatePowerup();
            }
        }
    }

	public void Init (int levelId) {
        string powerupFile = GameUtils.GetBigPowerup(powerupId);
        if (!GameUtils.IsPowerupEnabled(powerupId, levelId)) {
            isEnabled = false;
            // Removing the button tween leaves a locked slot with no press feedback.
            Destroy(gameObject.GetComponent<tk2dUIButtonTween>());
        } else {
            lockedSprite.SetSprite("game_bot_bar_unlocked");

            GameObject image = Instantiate(Resources.Load(powerupFile)) as GameObject;
            image.transform.parent = imageCont.transform;
            image.transform.localPosition = new Vector3(0, 0, -100);
            image.transform.localScale = new Vector3(imageScale, imageScale, imageScale);
        }
        updatePowerup();
	}

    public void OnClick () {
        if (!isEnabled) {
            return;
        }

        PowerupData data = GameManager.Instance.GetPowerup(powerupId);
        // With none owned, the click becomes a purchase; otherwise the id goes to whatever listens
        // under the name PowerupsListBar.
        if (data.amount == 0) {
            EventManager.Instance.QueueEvent(new WindowEvent("BuyPowerupWindow", "Show", powerupId));
        } else {
            EventManager.Instance.QueueEvent(new WindowEvent("PowerupsListBar", "Call", powerupId));
        }
    }

    /// <summary>
    /// Picks one of three badge states. For example, amount 0 shows the plus sprite with no text,
    /// and amount 3 shows the number sprite with the text 3.
    /// </summary>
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
