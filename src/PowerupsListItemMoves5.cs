/*
 * Drives a hidden button that offers extra moves: it starts at zero scale and appears only when a
 * WindowEvent named after it asks to Activate. Activation pops the button in with a bounce and
 * starts a particle highlight. A click stops the highlight and sends a CanAddPowerup BoardEvent
 * asking whether the powerup may be added, and opens the buy window only if the answer is yes.
 */
using UnityEngine;

public class PowerupsListItemMoves5 : SafeEventListener {

    public int powerupId;
    public ParticleSystem highlightPS;
    public tk2dUIButtonTween button;

    /// <summary>
    /// Set on the first activation and never cleared here, so later activations skip the pop-in.
    /// </summary>
    protected bool isActive = false;

    private void Awake () {
        transform.localScale = Vector3.zero;
        EventManager.Instance.AddListener(this, "WindowEvent");
    }

    protected override void HandleEvent (IEvent e) {
        if (e is WindowEvent) {
            WindowEvent evt = (WindowEvent)e;
            if (evt.name.Equals(name)) {
                if (evt.action.Equals("Unhighlight")) {
                    if (isActive) {
                        highlightEnabled(false);
                    }
                } else if (evt.action.Equals("Activate")) {
                    activateCont();
                }
            }
        }
    }

    protected void activateCont () {
        if (!isActive) {
            isActive = true;
            pQueue q = pQueue.AddQueue(gameObject, false);
            transform.localScale = Vector3.zero;
            q.AddTween(gameObject, pTweenParams.BuildF(0f, 1f, 0.5f, pEasing.EaseType.easeOutBounce5, "ptuLocalScale"), 0.5f);
            // The idle effect is queued behind the 0.5 second grow tween rather than switched on
            // at once.
            q.AddFunction(delegate() {
                button.IdleEffect = true;
            }, 0f);

            highlightEnabled(true);
        } else {
            button.IdleEffect = true;
            highlightEnabled(true);
        }
    }

    protected void highlightEnabled (bool enable) {
        if (enable) {
            // The highlight begins 0.3 seconds later, once the button has started to appear.
            ThreadsafeTimer.Add(gameObject).Later(0.3f, delegate (object obj) { 
                highlightPS.enableEmission = true;
                highlightPS.Play();
            });
        } else {
            button.IdleEffect = false;
            highlightPS.enableEmission = false;
            ThreadsafeTimer.Add(gameObject)
            .Later(2f, delegate (object obj) {
                 highlightPS.Stop();
            });
        }
    }

    public void OnClick () {
        highlightEnabled(false);
        EventManager.Instance.TriggerEvent(new BoardEvent("CanAddPowerup", powerupId, delegate(bool res) {
            doSelectPowerup(res);
        }));
    }

    private void doSelectPowerup (bool res) {
        if (!res) {
            return;
        }
        EventManager.Instance.QueueEvent(new WindowEvent("BuyPowerupWindow", "Show", powerupId));
    }
}
