/*
 * A MonoBehaviour on a piece's sprite that links back to its MainObject. Subclasses extend onInit.
 * Its protected methods let a tween move or animate the piece. Removal shrinks the parent
 * container through pTween, either at once or after a delay that counts down through onUpdate.
 */
using UnityEngine;

public class MainObjectScript : MonoBehaviour
{
    public tk2dBaseSprite tileSprite;
    public tk2dBaseSprite[] additionalSprites;
    public GameObject[] additionalObjects;

    public static float DESTROY_ANIM_TIME = 0.2f;

    protected MainObject mainObject;
    protected bool destroyScheduled = false;
    protected float destroyIn = 0f;

    public void Init(MainObject mainObject)
    {
        this.mainObject = mainObject;
        onInit();
    }

    protected virtual void onInit()
    {
    }

    protected void ptuObjectPosition(Vector2 pos)
    {
        mainObject.SetCurrentPosition(pos.x, pos.y);
    }

    /// <summary>
    /// Passes z through as well, which overrides the piece's layer z.
    /// </summary>
    protected void ptuObjectPosition3(Vector3 pos)
    {
        mainObject.SetCurrentPosition(pos.x, pos.y, pos.z);
    }

    protected void ptcDefaultState()
    {
        mainObject.SwitchStateGeneric(GenericObjectScript.AnimState.Default);
        mainObject.SwitchStateMatchable(MatchableScript.AnimState.Default);
    }

    protected void ptcDropState()
    {
        mainObject.Drop();
    }

    /// <summary>
    /// A delay of 0 or less runs onUpdate at once, which removes the piece immediately. A positive
    /// delay only counts down when onUpdate is called again.
    /// </summary>
    public void ScheduleDestroy(float delay = 0f)
    {
        destroyScheduled = true;
        destroyIn = delay;
        if (delay <= 0f)
        {
            onUpdate();
        }
    }

    public void Destroy()
    {
        // Destroys only this sprite object, immediately; the parent container remains.
        DestroyImmediate(this.gameObject);
    }

    public void Scale(float scale)
    {
        tileSprite.scale = new Vector3(scale, scale, scale);
    }

    protected void onUpdate()
    {
        if (destroyScheduled)
        {
            destroyIn -= Time.deltaTime;
            if (destroyIn <= 0f)
            {
                Remove();
                destroyScheduled = false;
            }
        }
    }

    public void Remove()
    {
        // Shrinks the parent container to scale 0 over DESTROY_ANIM_TIME and passes "ptcDestroy"
        // to pTween with the tween.
        pTween.AddTween(transform.parent.gameObject, pTweenParams.BuildF(transform.parent.transform.localScale.x, 0, DESTROY_ANIM_TIME, pEasing.EaseType.easeOutCubic, "ptuLocalScale", "ptcDestroy"));
    }
}
