/*
 * Shows a bonus badge whose label is set by Init and whose sprite scale is animated by pTween
 * through the ptuContScale callback. Appear grows the sprite from zero, Shake jiggles it only when
 * the value changed since the previous Init, and Remove shrinks it to nothing before the
 * ptcDestroy callback runs.
 */
using UnityEngine;

public class MainBonusScript : MonoBehaviour {
    public static float DESTROY_ANIM_TIME = 0.2f;
    public static float APPEAR_ANIM_TIME = 0.2f;
    public tk2dSprite bonusSprite;
    public tk2dTextMesh bonusText;
    public tk2dTextMesh bonusText2;
    protected MainObject.ObjectBonus type;
    protected int param;
    protected bool shouldShake;
    protected int lastParam = -1;

    public MainObject.ObjectBonus Type {get {return type;} set {type = value;}}
    public int Param {get {return param;} set {param = value;}}

    public void Init(MainObject.ObjectBonus type,int param)
    {
        this.type = type;
        this.param = param;
        this.bonusText2.Text = this.bonusText.Text = getBonusText();
        // lastParam starts at -1, so the first Init flags a shake; re-initialising with 3 then 3
        // gives no shake, while 3 then 5 does.
        this.shouldShake = (this.lastParam != param);
        this.lastParam = param;
    }

    protected string getBonusText() {
        if (type == MainObject.ObjectBonus.Plus) {
            // A Plus bonus with param 4 reads "+4"; every other type gets an empty label.
            return Sprintf.s("+%d",param);
        }
        return string.Empty;
    }

    public void Appear() {
        pTween.AddTween(gameObject,pTweenParams.BuildF(0,1,APPEAR_ANIM_TIME,pEasing.EaseType.easeInBounce,"ptuContScale"));
        // Zeroing the scale right after adding the tween keeps the sprite hidden until the bounce
        // grows it to 1.
        this.bonusSprite.transform.localScale = Vector3.zero;
        // A fresh appearance already animates, so any pending shake is dropped.
        this.shouldShake = false;
    }

    public void Shake()
    {
        if (shouldShake) ObjectShake.AddShake(bonusSprite.gameObject, 0.005f, APPEAR_ANIM_TIME);
        shouldShake = false;
    }

    public void Remove()
    {
        // The shrink starts from the sprite's current scale, so removing mid-appear does not snap
        // back to 1.
        pTween.AddTween(gameObject,pTweenParams.BuildF(bonusSprite.transform.localScale.x,0,DESTROY_ANIM_TIME,pEasing.EaseType.easeOutSine,"ptuContScale","ptcDestroy"));

    }

    private void ptuContScale(float scale)
    {
        bonusSprite.transform.localScale = new Vector3(scale,
                                scale,scale);
    }


}
