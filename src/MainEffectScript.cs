/*
 * Animates a board effect marker: Init stores its type, and Appear scales the object up from zero.
 * Appear also pulses the optional effectCont and spins the background sprite through pQueue
 * chains. Remove shrinks the object away and stops the pulse. GetEffectName maps an effect type to
 * a name string.
 */
using UnityEngine;

public class MainEffectScript : MonoBehaviour {
    public static float DESTROY_ANIM_TIME = 0.2f;
    public static float APPEAR_ANIM_TIME = 0.5f;
    public GameObject effectCont;
    public tk2dSprite bgSprite;
    protected MainObject.ObjectEffect type;

    public MainObject.ObjectEffect Type {get {return type;} set {type = value;}}

    public void Init(MainObject.ObjectEffect type)
    {
        this.type = type;
    }

    public void Appear() {
        float pulseTime=1.5f;
        float minScale=0.9f;
        float maxScale=1.1f;
        // The object is set to full scale before the tween is added, then to zero, so the grow-in
        // over 0.5 s starts from an invisible state.
        transform.localScale = Vector3.one;
        pTween.AddTween(gameObject,pTweenParams.BuildF(0,1,MainEffectScript.APPEAR_ANIM_TIME,pEasing.EaseType.easeOutSine,"ptuLocalScale"));
        transform.localScale = Vector3.zero;

        if (effectCont != null) {
            // Pulse goes 0.9 to 1.1 and back, 1.5 s each way, so one full cycle takes 3 s.
            pQueue pulseQueue = pQueue.AddQueue(gameObject,true);
            pulseQueue.AddTween(effectCont,pTweenParams.BuildF(minScale,maxScale,pulseTime,pEasing.EaseType.easeInOutSine,"ptuLocalScale"),pulseTime);
            pulseQueue.AddTween(effectCont,pTweenParams.BuildF(maxScale,minScale,pulseTime,pEasing.EaseType.easeInOutSine,"ptuLocalScale"),pulseTime);

        }

        float rotationTime = 10;
        // The background turns a full 360 degrees linearly every 10 s.
        pQueue q = pQueue.AddQueue(bgSprite.gameObject,true);
        q.AddTween(bgSprite.gameObject,pTweenParams.BuildF(0,360,rotationTime,pEasing.EaseType.linear,"ptuLocalRotationZ"),rotationTime);
    }

    public void Remove()
    {
        // Shrinking starts from the current x scale and finishes with ptcDestroy after 0.2 s.
        pTween.AddTween(gameObject,pTweenParams.BuildF(transform.localScale.x,0,DESTROY_ANIM_TIME,pEasing.EaseType.easeOutCubic,"ptuLocalScale","ptcDestroy"));
        if (effectCont != null) {
            // Halting effectCont's tweens keeps the pulse from rescaling the container while the
            // marker disappears.
            pTween.Stop(effectCont);
        }
    }

    public static string GetEffectName(MainObject.ObjectEffect type)
    {
        if (type == MainObject.ObjectEffect.LineTop) {return "EffectLineTop";}
        if (type == MainObject.ObjectEffect.LineLeft) {return "EffectLineLeft";}
        if (type == MainObject.ObjectEffect.TripleLineLeft) {return "EffectTripleLineLeft";}
        if (type == MainObject.ObjectEffect.TripleLineTop) {return "EffectTripleLineTop";}
        if (type == MainObject.ObjectEffect.Cross) {return "EffectCross";}
        // Any type not listed above falls back to the cross name.
        return "EffectCross";
    }



}
