/*
 * Runs a lucky-wheel window that lands on a reward already held in GameManager.Instance.Wheel. On
 * a "Show" WindowEvent it places up to eight reward items around the wheel and picks a matching
 * slot and one of three pointer fields in advance. A successful rewarded video leads to doSpin,
 * which chains two tweens that call updateAngle every step and onStop at the end, while Update
 * swings the pointer as pegs pass. onStop shows the reward, greys out the wheel and schedules a
 * data refresh. While the wheel is disabled, Update keeps the countdown current and rebuilds the
 * content once it expires.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class WheelWindow : SafeEventListener {
    public tk2dTextMesh titleText;
    public GameObject wheelSprite;
    public tk2dSprite wheelSpriteInner;
    public GameObject handSprite;
    public GameObject wheelItemsCont;
    public RewardContScript rewardCont;
    public GameObject spinButton;
    public tk2dTextMesh creatureText;
    public tk2dTextMesh timeLeftText;

    /// <summary>
    /// All angles in degrees. Each 45° slot holds three 15° pointer fields that start 7.5° in; the
    /// pointer lifts over the last 13° of a field, up to 45°, and drops back at 200° per second.
    /// </summary>
    protected float handOffset = 7.5f;
    protected float handFieldSize = 15;
    protected float handFieldMove = 13;
    protected float handMaxAngle = 45;
    protected float handSpeed = 200;

    protected float angle;
    protected float handAngle;
    
    protected int finalQuadrant;
    protected int finalHand;
    
    protected bool isSpinning;
    protected bool isEnabled;
    protected bool isShown;
    protected bool isOutOfTurns;
    protected bool isMoreMoves;

    protected int rewardType;
    protected int rewardParam;

    protected Color colorGray = new Color(0.45f, 0.45f, 0.45f, 1);

    protected float soundAngleOffset = -7.5f;
    protected int lastSoundAngle = -999;
    protected int soundAngleStep = 15;

    protected string referrer = string.Empty;

    private void Start() {
        titleText.Text = T._("Lucky Wheel");
        
        EventManager.Instance.AddListener(this, "WindowEvent");
        EventManager.Instance.AddListener(this, "ConnectionStateEvent");

        // Rewarded video setup is deferred by 15 on ThreadsafeTimer after start, and is also
        // repeated on every Show.
        ThreadsafeTimer.Instance.Later(15, (obj) => {
            AdsMgr.Instance.InitRewardedVideo();
        });
    }
    
    protected override void HandleEvent(IEvent e) {
        if (e is WindowEvent) {
            WindowEvent evt = (WindowEvent) e;
            
            if (evt.name.Equals(name)) {
                if (evt.action.Equals("Show")) {        // prepare content
                    isShown = true;
                    
                    // A positive param switches to out-of-turns mode, where initWheelCont takes
                    // the end-game reward and replaces slot 0 with an extra-turns item.
                    isOutOfTurns = evt.param > 0;
                    
                    referrer = evt.category;
                    AnalyticsManager.Instance.WheelShown(referrer);
                    
                    AdsMgr.Instance.InitRewardedVideo();
                    
                    initContent();
                    
                } else if (evt.action.Equals("Hide")) { // remove content
                    isShown = false;
                    
                    removeContent();
                }
            }
        } else if (((ConnectionStateEvent) e).type == ConnectionStateEvent.STATE_CONNECTED && GameManager.Instance.Wheel.validTo <= Utils.GetUnixTimestamp()) {
            // The wheel's first data, and new data once it has run out, come when the game is
            // connected; the button shows once it has items.
            ActionData action = new ActionData();
            action.action = Constants.ACTION_GET_WHEEL;
            ConnectionManager.Instance.SendAction(action, onGetWheel);
        }
    }
    
    private void Update() {
        if (!isShown) {
            return;
        }
        
        if (isSpinning) {
            // The pointer first falls back at handSpeed, then is raised to the peg height for the
            // current wheel position, so it snaps up gradually and drops quickly.
            handAngle = Mathf.Max(0, handAngle - handSpeed * Time.deltaTime);

            // t is the position within the current 15° field; above 2° the lift grows linearly,
            // e.g. t = 8.5 gives 45 * 6.5 / 13 = 22.5°.
            float t = (angle - handOffset) % handFieldSize;
            if (t > handFieldSize - handFieldMove) {
                handAngle = Mathf.Max(handAngle, handMaxAngle * ((t - (handFieldSize - handFieldMove)) / handFieldMove));
            }
            
            handSprite.transform.localRotation = Quaternion.Euler(0, 0, -handAngle);
        }
        
        if (!isEnabled) {
            // While disabled, the countdown text updates every frame and the content is rebuilt
            // once the time left goes negative.
            if (updateTimeLeft()) {
                initContent();
            }
        }
    }
    
    protected void updateAngle(float angle) {
        // Integer division buckets the wheel into 15° steps shifted by 7.5°, so one click plays
        // per peg passed, e.g. angle 40 gives 32 / 15 = 2 and angle 55 gives 47 / 15 = 3; the
        // initial -999 makes the first call always play.
        int soundAngle = Mathf.RoundToInt(angle + soundAngleOffset) / soundAngleStep;

        if (soundAngle != lastSoundAngle) {
            lastSoundAngle = soundAngle;
            AudioMgr.Instance.PlaySound("wheel" + Utils.GetRandomInt(1, 4));
        }

        this.angle = angle;
        wheelSprite.transform.localRotation = Quaternion.Euler(0, 0, angle);
    }
    
    /// <summary>
    /// Called by name when the long spin tween from doSpin ends; every follow-up step is a timed
    /// callback, so the window must stay alive for about 10 after the stop.
    /// </summary>
    protected void onStop() {
        ThreadsafeTimer.Instance.Later(0.5f, (obj) => {
            rewardCont.ShowReward(rewardType, rewardParam);
            creatureText.Text = T._("Congratulations!");
        });
        
        // At 2.1 the wheel is reset and greyed; isSpinning only turns false here, so
        // TryToCloseWindow is ignored until then.
        ThreadsafeTimer.Instance.Later(2.1f, (obj) => {
            wheelSprite.transform.localRotation = Quaternion.Euler(0, 0, 0);
            handSprite.transform.localRotation = Quaternion.Euler(0, 0, 0);
            
            Utils.DestroyChildren(wheelItemsCont);
            
            pTween.AddTween(wheelSpriteInner.gameObject, pTweenParams.BuildC(wheelSpriteInner.color, colorGray, 0.4f, pEasing.EaseType.linear, "ptuSpriteColor"));
            
            // Clearing isEnabled hands control to Update, which polls updateTimeLeft until the
            // wheel is available again.
            isEnabled = false;
            Utils.ObjectActive(timeLeftText.gameObject, true);
            updateTimeLeft();
            
            isSpinning = false;

            creatureText.Text = T._("Come back soon and spin my incredible wheel again!");
        });

         // An extra-turns reward closes this window at 2.3 and then asks the OutOfTurns window to
         // add the moves at 2.6.
         if (isMoreMoves) {
            ThreadsafeTimer.Instance.Later(2.3f, (obj) => {
                // close wheel window
                EventManager.Instance.QueueEvent(new WindowEvent("WheelWindow", "Hide"));
            });

            ThreadsafeTimer.Instance.Later(2.6f, (obj) => {
                // show out of turns window
                EventManager.Instance.QueueEvent(new WindowEvent("OutOfTurns", "AddWheelMoves"));
            });
        }
        
        ThreadsafeTimer.Instance.Later(10, (obj) => {
            // fetch updated wheel data
            ActionData action = new ActionData();
            action.action = Constants.ACTION_GET_WHEEL;
            ConnectionManager.Instance.SendAction(action, onGetWheel);
        });
    }
    
    /// <summary>
    /// Replaces the shared wheel data; the window only reads it again on the next initContent.
    /// </summary>
    private void onGetWheel(ActionResponse response) {
        GameManager.Instance.Wheel = GameDataWheel.Deserialize(Json.Deserialize(response.stringParam1));
    }
    
    protected void removeContent() {
    }
    
    /// <summary>
    /// Resets the wheel, pointer, spin button and reward display, then shows either a spinnable
    /// wheel or the greyed wheel with a countdown.
    /// </summary>
    protected void initContent() {
        wheelSprite.transform.localScale = Vector3.one;
        
        rewardCont.Hide();
        isSpinning = false;
        
        spinButton.transform.localScale = Vector3.one;
        
        angle = 0;
        handAngle = 0;
        wheelSprite.transform.localRotation = Quaternion.Euler(0, 0, 0);
        handSprite.transform.localRotation = Quaternion.Euler(0, 0, 0);

        if (GUIUtils.IsWheelAvailable()) {
            creatureText.Text = T._("Hey there!\nWatch an ad and get a spin!");

            Utils.ObjectActive(spinButton, true);
            Utils.ObjectActive(timeLeftText.gameObject, false);
            
            initWheelCont();
            
            isEnabled = true;
        } else {
            Utils.ObjectActive(spinButton, false);
            Utils.ObjectActive(timeLeftText.gameObject, true);
            
            wheelSpriteInner.color = colorGray;
            creatureText.Text = T._("Come back soon and spin my incredible wheel again!");
            
            isEnabled = false;
            updateTimeLeft();
        }
    }
    
    /// <summary>
    /// Returns true only once TimeLeftToWheel is negative; the text keeps its last non-negative
    /// value.
    /// </summary>
    protected bool updateTimeLeft() {
        int timeLeft = GUIUtils.TimeLeftToWheel();
        if (timeLeft >= 0) {
            timeLeftText.Text = Utils.FormatTimeLeftMS(timeLeft);
        }
        return timeLeft < 0;
    }
    
    protected void initWheelCont() {
        // The reward is fixed before the spin; the layout below only chooses where on the wheel it
        // lands.
        rewardType = isOutOfTurns ? GameManager.Instance.Wheel.endGameRewardType : GameManager.Instance.Wheel.rewardType;
        rewardParam = isOutOfTurns ? GameManager.Instance.Wheel.endGameRewardParam : GameManager.Instance.Wheel.rewardParam;
        
        // Winning extra wheel turns makes onStop hand over to the OutOfTurns window.
        isMoreMoves = (rewardType == Constants.REWARD_POWERUPS && rewardParam == Constants.POWERUP_TURNS_WHEEL);
        
        wheelSpriteInner.color = new Color(1, 1, 1, 1);
        
        Utils.DestroyChildren(wheelItemsCont);

        List<int> possibleQuadrants = new List<int>();
        
        // The wheel has eight 45° slots; a slot past the end of the items list stays empty.
        for (int i = 0; i < 8; ++i) {
            if (i >= GameManager.Instance.Wheel.items.Count) {
                continue;
            }

            DataWheelItem item = GameManager.Instance.Wheel.items[i];
            
            // special case - plus 1 turn for replay
            if (i == 0 && isOutOfTurns) {
                item = new DataWheelItem();
                item.type = Constants.REWARD_POWERUPS;
                item.param = Constants.POWERUP_TURNS_WHEEL;
            }
            
            // find
            if (item.type == rewardType && item.param == rewardParam) {
                // Matching runs after the slot-0 substitution, so in out-of-turns mode that slot
                // can be the winner. Every matching slot is a candidate.
                possibleQuadrants.Add(i);
            }
            
            // add
            float distance = 300;
            // This local angle, in radians, hides the field. Slot i is centred at 67.5° - 45°·i,
            // so slots run clockwise; slot 0 at radius 300 sits near (114.8, 277.2).
            float angle = 67.5f * Mathf.Deg2Rad - i * 45 * Mathf.Deg2Rad;

            GameObject go = null;
            if (item.type == Constants.REWARD_COINS) {
                // Coin and life prefabs are picked by appending the amount to the name. Any type
                // or power-up not listed here leaves go null, so nothing is drawn, although the
                // slot can still be matched.
                go = Instantiate(Resources.Load("WheelItemCoins" + item.param)) as GameObject;
            } else if (item.type == Constants.REWARD_LIVES) {
                go = Instantiate(Resources.Load("WheelItemLives" + item.param)) as GameObject;
            } else if (item.type == Constants.REWARD_POWERUPS) {
                if (item.param == Constants.POWERUP_TRIDENT) {
                    go = Instantiate(Resources.Load("WheelItemPowerupTrident")) as GameObject;
                } else if (item.param == Constants.POWERUP_BOMB) {
                    go = Instantiate(Resources.Load("WheelItemPowerupBomb")) as GameObject;
                } else if (item.param == Constants.POWERUP_CROSS) {
                    go = Instantiate(Resources.Load("WheelItemPowerupCross")) as GameObject;
                } else if (item.param == Constants.POWERUP_TURNS_WHEEL) {
                    go = Instantiate(Resources.Load("WheelItemPowerupTurns")) as GameObject;
                }
            }

            if (go != null) {
                go.transform.parent = wheelItemsCont.transform;
                go.transform.localPosition = new Vector3(Mathf.Cos(angle) * distance,  Mathf.Sin(angle) * distance, 0);
                go.transform.localScale = Vector3.one;
                // A rotation of -(22.5 + 45·i) points each item's up axis outward along its
                // radius, e.g. -22.5° for slot 0 at 67.5°.
                go.transform.localRotation = Quaternion.Euler(0, 0, -(22.5f + 45 * i));
            }
        }

        finalQuadrant = Utils.GetRandomItem<int>(possibleQuadrants);
        // doSpin handles pointer fields 0, 1 and 2.
        finalHand = Utils.GetRandomInt(0, 3);

        Utils.DebugLog("Stopping at quadrant %d, hand %d", finalQuadrant, finalHand);
    }
    
    public void TryToCloseWindow() {
        if (!isSpinning) {
            EventManager.Instance.QueueEvent(new WindowEvent("WheelWindow", "Hide"));
        }
    }
    
    public static bool IsVideoAvailable() {
        // disabled on amazon
        if (BuildInfo.ANDROID_VERSION == Constants.ANDROID_VERSION_AMAZON) {
            return false;
        }
        return AdsMgr.Instance.IsRewardedVideoAvailable();
    }
    
    public void Spin() {
        if (AdsMgr.Instance.IsRewardedVideoAvailable()) {
            Utils.DebugLog("Show rewarded video");
            
            AudioMgr.Instance.StopMusic(false);

            // The video is shown from a timer callback rather than directly inside this call.
            ThreadsafeTimer.Instance.Later(0.001f, (o) => {
                AdsMgr.Instance.ShowRewardedVideo(onRewardedVideoComplete);
            });
            
        } else {
            AdsMgr.Instance.InitRewardedVideo();
            
            AndroidUtils.OkDialog(T._("Sorry, no video is available at the moment. Please try again later!"), T._("OK"));
        }
    }
    
    protected void onRewardedVideoComplete(bool wasSuccessful) {
        AudioMgr.Instance.PlayMenu();
        
        // Menu music resumes whatever the outcome, but only a completed video spins the wheel and
        // prepares the next video.
        if (wasSuccessful) {
            doSpin(); 

            AdsMgr.Instance.InitRewardedVideo();
        }
    }
    
    protected void doSpin() {
        AnalyticsManager.Instance.WheelSpin(referrer);
        
        angle = 0;
        isSpinning = true;
        
        // Stores the spin time in MobilePrefs.
        MobilePrefs.Instance.LastWheelTime = Utils.GetUnixTimestamp();
        
        pTween.AddTween(spinButton, pTweenParams.BuildF(1, 0, 0.3f, pEasing.EaseType.easeOutSine, "ptuLocalScale", "ptcHide"));
        
        creatureText.Text = T._("Good luck!");
        
        // A one-unit wind-up from 0 to 720 and the six-unit run below both drive updateAngle, and
        // only the second one calls onStop.
        pTween.AddTween(gameObject, pTweenParams.BuildF(0, 720, 1, pEasing.EaseType.easeInWheel, "updateAngle", "stop"));

        // Worked case: quadrant 3, field 1 and random 0.5 give 135 + 7.5 + 15 + 7.5 = 165.
        float stopAngle = finalQuadrant * 45 + handOffset + finalHand * handFieldSize;
                  
        // Field 0 ends 1.5–2.25° into the field, just where the pointer starts to lift. Field 2
        // ends at 12.75–13.5°, with the pointer raised to about 37–40°. Field 1 can end anywhere
        // from 1.5° to 13.5°.
        if(finalHand == 0) {
            stopAngle += handFieldSize * Utils.GetRandomFloat(0.1f, 0.15f);
        } else if(finalHand == 1) {
            stopAngle += handFieldSize * Utils.GetRandomFloat(0.1f, 0.9f);
        } else if(finalHand == 2) {
            stopAngle += handFieldSize * Utils.GetRandomFloat(0.85f, 0.9f);
        }
        
        // Normalises the target to 0–360 ahead of the current angle and adds four full turns, e.g.
        // 165 becomes 1605 from angle 0; multiples of 15 leave the pointer field unchanged.
        stopAngle = angle + Mathf.Repeat(stopAngle - angle, 360) + 1440;
        
        pTween.AddTween(gameObject, pTweenParams.BuildF(angle, stopAngle, 6, pEasing.EaseType.easeOutWheel, "updateAngle", "onStop"));
    }
}
