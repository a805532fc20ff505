using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shared between animators: batched frames per collection and animation, and one opaque copy per
/// material.
/// </summary>
public class pAnimatorCache
{
    /// <summary>
    /// Batched frames of one animation, filled lazily by pAnimator; frames not baked yet are null.
    /// </summary>
    public class pAnimatorCachedAnimation
    {
        protected Dictionary<int, pAnimationBatch> frames = new Dictionary<int, pAnimationBatch>();

        public pAnimatorCachedAnimation(pAnimationData anim)
        {
        }

        public pAnimationBatch GetBatchedFrame(int frame)
        {
            pAnimationBatch batch;
            return this.frames.TryGetValue(frame, out batch) ? batch : null;
        }

        public void SetBatchedFrame(int frame, pAnimationBatch batch)
        {
            this.frames[frame] = batch;
        }
    }

    private static pAnimatorCache instance;

    public static pAnimatorCache Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new pAnimatorCache();
            }
            return instance;
        }
    }

    protected Dictionary<string, pAnimatorCachedAnimation> animations = new Dictionary<string, pAnimatorCachedAnimation>();
    protected Dictionary<Material, Material> opaqueMaterials = new Dictionary<Material, Material>();

    public pAnimatorCachedAnimation GetBatchedAnimation(string collectionName, pAnimationData anim)
    {
        string key = collectionName + "/" + anim.name;
        if (!this.animations.ContainsKey(key))
        {
            this.animations[key] = new pAnimatorCachedAnimation(anim);
        }
        return this.animations[key];
    }

    /// <summary>
    /// The copy uses the opaque unlit shader, as tk2dChangeOpaque does for sprites.
    /// </summary>
    public Material GetOpaqueMaterial(Material shared)
    {
        if (!this.opaqueMaterials.ContainsKey(shared))
        {
            Material opaque = Object.Instantiate(shared) as Material;
            opaque.shader = Shader.Find("Unlit/Texture");
            this.opaqueMaterials[shared] = opaque;
        }
        return this.opaqueMaterials[shared];
    }
}
