/*
 * Controls the powerup bar: it lines up the back and moves buttons with the screen edges,
 * initialises each slot for a level, and handles Call and HighlightBig WindowEvents sent to its
 * name. Board powerups must pass the board's CanAddPowerup check, after which the list hides and
 * the single powerup bar shows. The extra-turns powerup is spent on the spot.
 */
using UnityEngine;

public class PowerupsListScript : SafeEventListener {

    public tk2dSprite backButton;
    public GameObject movesButton;
    public GameObject buttonsCont;
    public PowerupsListItem2[] powerups;

    /// <summary>
    /// Remembers the id from the last Call so doSelectPowerup can pass it on when the board
    /// answers.
    /// </summary>
    private int powerupId = 0;

    private void Awake () {
	    EventManager.Instance.AddListener(this, "WindowEvent");
        // For example, with VirtualWidth 640 the back button goes to x -322 and the moves button
        // to x 318, both at the back button's y and z.
        backButton.transform.localPosition = new Vector3(-GUIManager.Instance.VirtualWidth / 2f - 2f, backButton.transform.localPosition.y, backButton.transform.localPosition.z);
        movesButton.transform.localPosition = new Vector3(GUIManager.Instance.VirtualWidth / 2f - 2f, backButton.transform.localPosition.y, backButton.transform.localPosition.z);
    }

    public void Init (int levelId) {
        foreach (PowerupsListItem2 item in powerups) {
            item.Init(levelId);
        }
    }

    protected override void HandleEvent (IEvent e) {
        // Awake subscribes only to WindowEvent, so every event is cast directly.
        WindowEvent evt = (WindowEvent)e;
        if (evt.name.Equals(name)) {
            if (evt.action.Equals("Call")) {
                powerupId = evt.param;
                if (new System.Collections.Generic.List<int> (new int[] {
                        Constants.POWERUP_BOMB,
                        Constants.POWERUP_TRIPLE_ROCKET,
                        Constants.POWERUP_CROSS,
                        Constants.POWERUP_FISHHOOKS,
                        Constants.POWERUP_TRIDENT}).Contains(powerupId)
                ) {
                    EventManager.Instance.TriggerEvent(new BoardEvent("CanAddPowerup", powerupId, delegate(bool res) {
                        doSelectPowerup(res);
                    }));
                } else if (powerupId == Constants.POWERUP_TURNS5) {
                    // Extra turns skip the board check: the use is queued with ConnectionManager,
                    // one owned copy is removed, and half a second later the board is told to add
                    // turns.
                    ActionData data = new ActionData();
                    data.action = Constants.ACTION_POWERUP_USED;
                    data.intParam1 = powerupId;
                    ConnectionManager.Instance.QueueAction(data);
                    PowerupData owned = GameManager.Instance.GetPowerup(powerupId);
                    owned.amount--;
                    GameManager.Instance.UpdatePowerup(owned);

                    ThreadsafeTimer.Instance.Later(0.5f, delegate(object obj) {
                        EventManager.Instance.QueueEvent(new BoardEvent("OutOfTurnsAdd"));
                    });
                }
            }
            else if (evt.action.Equals("HighlightBig")) {
                GameObject hlEffect = Instantiate(Resources.Load("PowerupHighlightEffectBig")) as GameObject;
                hlEffect.transform.parent = buttonsCont.transform;
                hlEffect.transform.localPosition = new Vector3(0, 0, 500);
                DelayedDestroyScript.AddDestroy(hlEffect, 5f);
            }
        }
    }

    private void doSelectPowerup (bool res) {
        if (!res) {
            return;
        }
        EventManager.Instance.QueueEvent(new WindowEvent("PowerupsListBar", "Hide"));
        EventManager.Instance.QueueEvent(new WindowEvent("PowerupBar", "Show", powerupId));
    }
}
