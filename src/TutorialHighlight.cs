/*
 * Fades a highlight in to 0.65 alpha, fades it out and destroys it, and resizes it on request.
 */
using UnityEngine;

public class TutorialHighlight : MonoBehaviour {

    protected static float MAX_ALPHA = 0.65f;

    public GameObject[] colliders;

    public void Appear () {
        pTween.AddTween(gameObject, pTweenParams.BuildF(0f, MAX_ALPHA, 0.3f, pEasing.EaseType.easeInSine, "ptuSpriteAlpha"));
    }

    public void Remove () {
        // Stops any running fade-in so the two alpha tweens do not overlap.
        pTween.Stop(gameObject);
        pTween.AddTween(gameObject, pTweenParams.BuildF(MAX_ALPHA, 0f, 0.2f, pEasing.EaseType.easeOutSine, "ptuSpriteAlpha", "ptcDestroy"));   
    }

    public void Scale (float sx, float sy) {
        tk2dSlicedSpriteEdge box = GetComponent<tk2dSlicedSpriteEdge>();

        if (box != null) {
            box.dimensions = new Vector2(sx, sy);
            tk2dSpriteDefinition def = box.CurrentSprite;
            // Puts the four colliders at the edges, inset by the border. For example, sx 200 with
            // a sprite width of 10 units and borderLeft 0.2 gives x = (200 - 2) / 2 = 99;
            // colliders must hold four entries.
            float x = (sx - (def.positions[1].x - def.positions[0].x) * box.borderLeft) / 2f;
            float y = (sy - (def.positions[2].y - def.positions[0].y) * box.borderTop) / 2f;
            colliders[0].transform.localPosition = new Vector3(-x, 0, 0);
            colliders[1].transform.localPosition = new Vector3(x, 0, 0);
            colliders[2].transform.localPosition = new Vector3(0, y, 0);
            colliders[3].transform.localPosition = new Vector3(0, -y, 0);
        } else {
            transform.localScale = new Vector3(sx, sy, 1);
        }
    }
}
