/*
 * Shows a tutorial character with a speech bubble. Init builds the creature from a named prefab
 * and fills in the text, Appear spins the glow and fades everything in, and Remove fades
 * everything out and destroys the object. When the creature data asks for a continue button, the
 * button layout and a background collider are shown, and OnButton runs the stored callback.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialCreature : MonoBehaviour {

    public GameObject creatureCont;
	public tk2dSprite bgSprite;
	public GameObject bubbleCont;
    public GameObject normalTextCont;
    public GameObject buttonTextCont;
    public tk2dTextMesh bubbleTextNormal;
    public tk2dTextMesh bubbleTextButton;
    public tk2dTextMesh continueText;
    public GameObject colliderBg;

    private System.Action callback;

    public void Init (TutorialCreatureData creature, string text, System.Action callback) {
        this.callback = callback;

        continueText.Text = T._("Continue");

        // Exactly one of the two text layouts is active; both meshes get the same text, so either
        // can show it.
        Utils.ObjectActive(normalTextCont, !creature.continueButton);
        Utils.ObjectActive(buttonTextCont, creature.continueButton);
        Utils.ObjectActive(colliderBg, creature.continueButton);
        bubbleTextNormal.Text = bubbleTextButton.Text = text;

        GameObject go = Instantiate(Resources.Load(creature.name)) as GameObject;
        go.transform.parent = creatureCont.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = new Vector3(creature.scale, creature.scale, creature.scale);
		bgSprite.transform.localScale = new Vector3(creature.highlightScale, creature.highlightScale, creature.highlightScale);

        // The prefab's own MainObjectScript is removed with DestroyImmediate, so it is gone before
        // the looping pAnimatorPlay is attached.
        MainObjectScript parentAnimation = go.GetComponent<MainObjectScript>();

        if (parentAnimation != null) {
            DestroyImmediate(parentAnimation);
        }

        pAnimatorPlay play = go.AddComponent<pAnimatorPlay>();
        play.animator = go.GetComponent<pAnimator>();
        play.animationName = creature.anim;
        play.repeat = true;
    }

    public void Appear () {
        float rotationTime = 10f;
		// The glow behind the creature turns a full circle every 10 seconds in a repeating queue.
		pQueue q = pQueue.AddQueue(bgSprite.gameObject, true);
        q.AddTween(bgSprite.gameObject, pTweenParams.BuildF(0f, 360f, rotationTime, pEasing.EaseType.linear, "ptuLocalRotationZ"), rotationTime);

        animateAlpha(0, 1, 0.2f, pEasing.EaseType.easeOutSine);

        bubbleCont.transform.localScale = Vector3.zero;
        q = pQueue.AddQueue(gameObject, false);
        q.AddTween(bubbleCont, pTweenParams.BuildF(0f, 1f, 0.3f, pEasing.EaseType.easeOutBounce, "ptuLocalScale"), 0f);
    }

    public void animateAlpha (float from, float to, float time, pEasing.EaseType ease) {
        // Only children present at call time are faded; sprites, text meshes and pAnimators each
        // use their own alpha property.
        List<tk2dBaseSprite> sprites = new List<tk2dBaseSprite>(gameObject.GetComponentsInChildren<tk2dBaseSprite>());
        foreach (tk2dBaseSprite sprite in sprites) {
            pTween.AddTween(sprite.gameObject, pTweenParams.BuildF(from, to, time, ease, "ptuSpriteAlpha"));
        }
        List<tk2dTextMesh> text = new List<tk2dTextMesh>(gameObject.GetComponentsInChildren<tk2dTextMesh>());
        foreach (tk2dTextMesh mesh in text) {
            pTween.AddTween(mesh.gameObject, pTweenParams.BuildF(from, to, time, ease, "ptuTextAlpha"));
        }
        List<pAnimator> animators = new List<pAnimator>(gameObject.GetComponentsInChildren<pAnimator>());
        foreach (pAnimator animator in animators) {
            pTween.AddTween(animator.gameObject, pTweenParams.BuildF(from, to, time, ease, "SetAlpha"));
        }
    }

    public void Remove () {
        animateAlpha(1, 0, 0.2f, pEasing.EaseType.easeInSine);

        // After the fade the bubble shrinks, and a 0.3 second delay comes before destruction.
        pQueue q = pQueue.AddQueue(gameObject, false);

        q.AddTween(bubbleCont, pTweenParams.BuildF(1f, 0, 0.2f, pEasing.EaseType.easeInSine, "ptuLocalScale"), 0.1f);

        q.AddDelay(0.3f);
        q.AddFunction(delegate() {
            Destroy(gameObject);
        }, 0f);
    }

    public void OnButton () {
        // Does nothing when Init was given a null callback.
        if (callback != null) {
            callback();
        }
    }
}
