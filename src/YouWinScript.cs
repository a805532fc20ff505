/*
 * Plays the level-complete celebration. Awake indexes the decoration children of each section by a
 * 1-based section id, records their scales and parks the object off-screen. A "Show" event stores
 * the level, starts the win music and builds a tween queue that pops in the shadow, text,
 * highlight, creatures, bubbles and the decorations of that level's section. After showTime,
 * Update plays the reverse animation and then queues the completion callback after hideDelay and a
 * "LevelCompleted" Hide after 1.
 */
using UnityEngine;
using System;

public class YouWinScript : SafeEventListener {
    public tk2dSprite winText;
    public tk2dSprite bgShadow;
    public tk2dSprite highlight;
    public GameObject[] creatures;
    public ParticleSystem bubblePs;
    public GameObject[] sections;
    
    public float showTime;
    public float hideDelay;
    
    protected System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<GameObject>> decorsBySection = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<GameObject>>();
    protected System.Collections.Generic.Dictionary<int, GameObject> sectionsById = new System.Collections.Generic.Dictionary<int, GameObject>();
    protected System.Collections.Generic.Dictionary<GameObject, Vector3> originalScales = new System.Collections.Generic.Dictionary<GameObject, Vector3>();
    
    private int levelId;
    private bool isShown;
    private float timeLeft;
    private float bubblePsEmission;

    private void Awake() {
        bubblePsEmission = bubblePs.emissionRate;

        EventManager.Instance.AddListener(this, "WindowEvent");
        
        // The object is moved far away rather than deactivated, so it stays active and keeps
        // receiving events and Update calls.
        transform.localPosition = new Vector3(10000, 10000, transform.localPosition.z);
        
        for (int i = 0; i < sections.Length; ++i) {
            // Section ids start at 1 to match level.sectionId; a level whose sectionId has no
            // entry makes getDecors throw KeyNotFoundException.
            decorsBySection[i+1] = Utils.GetDirectChildren(sections[i]);
            sectionsById[i+1] = sections[i];
            
            foreach (GameObject go in decorsBySection[i+1]) {
                // Decorations can have non-uniform scales, so the show and hide tweens animate to
                // and from these saved vectors instead of 1.
                originalScales[go] = go.transform.localScale;
            }
        }
    }
    
    protected override void HandleEvent(IEvent e) {
        WindowEvent evt = (WindowEvent) e;

        if (evt.name.Equals(name)) {
            if (evt.action.Equals("Show")) {        // prepare content
                isShown = true;
                levelId = evt.param;

                timeLeft = showTime;
                
                AudioMgr.Instance.StopMusic(true);

                AudioMgr.Instance.PlayMusicSound("win");
                
                initCont();
                
                transform.localPosition = new Vector3(0, 0, transform.localPosition.z);
                
            } else if (evt.action.Equals("Hide")) { // remove content
                transform.localPosition = new Vector3(10000, 10000, transform.localPosition.z);
            }
        }
    }
    
    protected System.Collections.Generic.List<GameObject> getDecors() {
        Constants.Level level = GameUtils.GetLevel(levelId);
        return decorsBySection[level.sectionId];
    }
    
    protected Vector3 getOriginalScale(GameObject go) {
        if (!originalScales.ContainsKey(go)) {
            // Objects without a recorded scale fall back to Vector3.one.
            return Vector3.one;
        }
        return originalScales[go];
    }
    
    protected void initCont() {
        int sectionId = GameUtils.GetLevel(levelId).sectionId;
        
        foreach (var kvp in decorsBySection) {
            foreach (GameObject go in kvp.Value) {
                bool show = (kvp.Key == sectionId);
                
                pAnimator anim = go.GetComponent<pAnimator>();
                if (anim != null) {
                    // Decorations with a pAnimator are paused rather than deactivated; all others
                    // are toggled active for the current section only.
                    anim.Enabled = show;
                } else {
                    Utils.ObjectActive(go, show);
                }
            }
        }
        
        System.Collections.Generic.List<GameObject> objs = new System.Collections.Generic.List<GameObject>(creatures);
        objs.AddRange(getDecors());
        objs.Add(winText.gameObject);
        objs.Add(highlight.gameObject);
        
        bgShadow.color = new Color(1, 1, 1, 0);

        foreach (GameObject go in objs) {
            // Every animated object starts at zero scale, so the queued tweens grow it from
            // nothing.
            go.transform.localScale = new Vector3(0, 0, 0);
        }

        
        pQueue queue = pQueue.AddQueue(highlight.gameObject, true);        
        
        // The highlight spins 360° over 10 in its own queue until Update stops it.
        queue.AddTween(highlight.gameObject, pTweenParams.BuildF(0, 360, 10, pEasing.EaseType.linear, "ptuLocalRotationZ"), 10);
        
        queue = pQueue.AddQueue(gameObject, false);
        
        queue.AddTween(bgShadow.gameObject, pTweenParams.BuildF(0, 0.5f, 0.4f, pEasing.EaseType.easeOutSine, "ptuSpriteAlpha"), 0);

        queue.AddTween(winText.gameObject, pTweenParams.BuildF(0, 1f, 0.4f, pEasing.EaseType.easeOutBounce5Small, "ptuLocalScale"), 0.3f);

        queue.AddTween(highlight.gameObject, pTweenParams.BuildF(0, 1, 0.5f, pEasing.EaseType.easeOutSine, "ptuLocalScale"), 0);
        queue.AddTween(highlight.gameObject, pTweenParams.BuildF(0, 0.75f, 0.7f, pEasing.EaseType.easeOutSine, "ptuSpriteAlpha"), 0);

        foreach (GameObject go in creatures) {
            queue.AddTween(go, pTweenParams.BuildF(0, 1, Utils.GetRandomFloat(0.3f, 0.4f), pEasing.EaseType.easeOutSine, "ptuLocalScale"), 0.05f);
        }
        
        queue.AddDelay(0.2f);
        queue.AddFunction(() => {
            // Restores the emission rate saved in Awake, because hideCont sets it to 0.
            bubblePs.emissionRate = bubblePsEmission;
            bubblePs.Play();
        });
        
        System.Collections.Generic.List<GameObject> quickObjs = new System.Collections.Generic.List<GameObject>(getDecors());
        // A shuffled copy makes the decorations appear in a different order each time without
        // reordering the stored list.
        Utils.RandomizeList(quickObjs);

        foreach (GameObject go in quickObjs) {
            queue.AddTween(go, pTweenParams.Build3(Vector3.zero, getOriginalScale(go), Utils.GetRandomFloat(0.3f, 0.4f), pEasing.EaseType.easeOutSine, "ptuLocalScale3"), 0.02f);
        }
    }
    
    protected void hideCont() {
        // Zero emission stops new bubbles while existing ones finish; the particles are stopped
        // and cleared in Update's later callback.
        bubblePs.emissionRate = 0;
        
        pQueue queue = pQueue.AddQueue(gameObject, false);
        
        queue.AddTween(highlight.gameObject, pTweenParams.BuildF(0.75f, 0, 0.2f, pEasing.EaseType.easeOutSine, "ptuSpriteAlpha"), 0);

        System.Collections.Generic.List<GameObject> quickObjs = new System.Collections.Generic.List<GameObject>(getDecors());
        Utils.RandomizeList(quickObjs);

        foreach (GameObject go in quickObjs) {
            queue.AddTween(go, pTweenParams.Build3(getOriginalScale(go), Vector3.zero, Utils.GetRandomFloat(0.1f, 0.15f), pEasing.EaseType.easeOutSine, "ptuLocalScale3"), 0.02f);
        }
        
        foreach (GameObject go in creatures) {
            queue.AddTween(go, pTweenParams.BuildF(1, 0, Utils.GetRandomFloat(0.1f, 0.15f), pEasing.EaseType.easeOutSine, "ptuLocalScale"), 0.02f);
        }
        
        queue.AddTween(bgShadow.gameObject, pTweenParams.BuildF(0.5f, 0f, 0.3f, pEasing.EaseType.easeOutSine, "ptuSpriteAlpha"), 0);        

        queue.AddDelay(0.1f);

        queue.AddTween(winText.gameObject, pTweenParams.BuildF(1, 0, 0.2f, pEasing.EaseType.easeOutSine, "ptuLocalScale"), 0);
    }
    
    private void Update() {
        if (isShown) {
            timeLeft -= Time.deltaTime;
            
            if (timeLeft <= 0) {
                // Clearing isShown first makes the hide sequence run once per Show.
                isShown = false;
                
                hideCont();
                
                ThreadsafeTimer.Instance.Later(hideDelay, (obj) => {
                	EventManager.Instance.QueueEvent(new BoardEvent("LevelCompletedCallback", 0, null));
                });
                
                ThreadsafeTimer.Instance.Later(1, (obj) => {
                    bubblePs.Stop();
                    bubblePs.Clear();
                    
                    // Stops the highlight rotation started in initCont before the window is
                    // hidden.
                    pQueue.Stop(highlight.gameObject);
                    pTween.Stop(highlight.gameObject);
                    
                    EventManager.Instance.QueueEvent(new WindowEvent("LevelCompleted", "Hide"));
                });
            }
        }
    }
}
