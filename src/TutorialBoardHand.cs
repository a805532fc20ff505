/*
 * Animates a tutorial hand along a path of points: it fades in at the first point, moves along the
 * path, then fades out, and loops unless told otherwise.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialBoardHand : MonoBehaviour {

    public tk2dSprite handSprite;

    protected List<Vector3> points = new List<Vector3>();

    public void Init (List<Vector3> points) {
        this.points = points;
    }

    public void Show (bool repeat = true) {
        float delay = 0.3f;
        // Allows 0.3 seconds per segment, so 4 points give 0.9 seconds of movement; points must
        // hold at least one entry.
        float time = delay * (points.Count - 1);

        pQueue q = pQueue.AddQueue(gameObject, repeat);
        q.AddFunction(delegate() {
            transform.position = points[0];
            Color c = handSprite.color;
            c.a = 0f;
            handSprite.color = c;
        }, 0f);
        q.AddTween(gameObject, pTweenParams.BuildF(0f, 1f, 0.7f, pEasing.EaseType.easeOutSine, "ptuSpriteAlpha"), 0.5f);
        q.AddTween(gameObject, pTweenParams.Build(points, 5, time, pEasing.EaseType.linear, "ptuPosition"), time - .2f);
        q.AddTween(gameObject, pTweenParams.BuildF(1f, 0f, 0.7f, pEasing.EaseType.easeOutSine, "ptuSpriteAlpha"), 0.5f);
        if (!repeat) {
            q.AddFunction(delegate() {
                Destroy(gameObject);
            }, 0f);
        }
    }

    /// <summary>
    /// Stops both the tween and the queue, then fades from the current alpha and destroys the hand
    /// if asked.
    /// </summary>
    public void Remove (bool shouldDestroy = false) {
        pTween.Stop(gameObject);
        pQueue.Stop(gameObject);
        pTween.AddTween(gameObject, pTweenParams.BuildF(handSprite.color.a, 0f, 0.2f, pEasing.EaseType.easeOutSine, "ptuSpriteAlpha", shouldDestroy ? "ptcDestroy" : null));
    }
}
