/*
 * Plays named animations from an animation collection on a hierarchy of child sprite objects,
 * either by moving the real child objects or by baking each frame into one combined mesh on the
 * root. Awake maps child objects by name, builds a mirrored virtual hierarchy and sorts sprite
 * objects by depth. Unless batching is disabled, it also hides the child sprites and shows a
 * single mesh built from the first animation's frame 0. Play, PlayQueued and QueueCallback feed a
 * queue that Update drains whenever nothing is playing; playAnim sets playback and crossfade
 * state, processAnim advances time and applies the repeat mode, and updateAnim picks the frame to
 * draw. Batched frames come from a cache through getCachedBatch, which poses the virtual hierarchy
 * with batchAnimation and flattens it with getBatchData, while objects marked as always-animated
 * are written to their real transforms.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class pAnimator : MonoBehaviour
{
    /// <summary>
    /// One object property being blended during a crossfade: frameFrom is the value read from the
    /// real object when playAnim ran, frameTo is the baked target, and updateAnim interpolates
    /// between them.
    /// </summary>
    protected class CrossfadeItem
    {
        public GameObject gameObject;
        public pAnimationTimeline.TimelineType type;
        public pAnimationBakedFrame frameFrom;
        public pAnimationBakedFrame frameTo;
    }

    /// <summary>
    /// Playback queue entry, holding either a callback (name left null) or an animation name with
    /// its crossfade and random-start options. Update checks the callback first, so a callback
    /// entry never plays an animation.
    /// </summary>
    protected class QueueItem
    {
        public Action callback;
        
        public string name;
        public float crossfade;
        public bool randomPosition;

        /// <summary>
        /// The -1 default means no crossfade, because playAnim and updateAnim only blend when the
        /// value is above zero.
        /// </summary>
        public QueueItem(string name, float crossfade = -1, bool randomPosition = false)
        {
            this.name = name;
            this.crossfade = crossfade;
            this.randomPosition = randomPosition;
        }

        public QueueItem(Action callback)
        {
            this.callback = callback;
        }
    }

    public pAnimationCollection animationCollection;
    /// <summary>
    /// Vertex colour for the batched mesh; updateBatchedMesh compares the mesh's first existing
    /// colour with it to decide whether colours must be rewritten.
    /// </summary>
    protected Color meshColor = new Color(1f, 1f, 1f, 1f);
	protected Color whiteColor = new Color(1f, 1f, 1f, 1f);
	
	// Sort by animation playing order
    protected List<QueueItem> queue;
	
	// Current playing animation
    protected pAnimationData anim;
    /// <summary>
    /// Baked-frame cache for the current animation, replaced on each playAnim call.
    /// </summary>
    protected pAnimatorCache.pAnimatorCachedAnimation animBatched;
    /// <summary>
    /// Timelines of the current animation that belong to always-animated objects; they are applied
    /// to the real transforms whenever a new frame index is drawn.
    /// </summary>
    protected pAnimationTimeline[] animAlwaysAnimateTimelines;
    /// <summary>
    /// Playhead in seconds, from 0 to anim.length; it runs backward during the return half of
    /// PingPong.
    /// </summary>
    protected float animTime;
    /// <summary>
    /// Total crossfade length; together with animCrossfadeLeft it gives the blend factor (total -
    /// left) / total.
    /// </summary>
    protected float animCrossfadeTime;
    protected float animCrossfadeLeft;
    /// <summary>
    /// Set by processAnim when the crossfade runs out, so that updateAnim resets always-animated
    /// objects to their initial state exactly once.
    /// </summary>
    protected bool animCrossfadeEnded;
    /// <summary>
    /// Loops completed so far; only the Twice repeat mode reads it.
    /// </summary>
    protected int animRepeat;
    protected bool animIsForward;
    /// <summary>
    /// Frame index last drawn; -1 makes the next updateAnim draw whatever frame it lands on.
    /// </summary>
    protected int animLastFrameIndex;
	
	// Unity game objects
    protected Dictionary<string, GameObject> objectMapping;
    /// <summary>
    /// Names of the objects in the collection's initial state, ordered by z with larger z first.
    /// </summary>
    protected List<string> sortedObjects;
	
	// Crossfade
    protected pAnimationBatch crossfadeOrigin;
	
	// Flags
    protected bool animPaused;
    /// <summary>
    /// Set by Unity's visibility callbacks; Update does no work while this is false unless batching
    /// is disabled.
    /// </summary>
    protected bool isVisible;
	
	// Mesh objects
    protected Mesh batchMesh;
    /// <summary>
    /// Added to the root by initBatchObject; only exists when batching is on.
    /// </summary>
    protected MeshFilter meshFilter;
    /// <summary>
    /// Batch most recently pushed to the mesh; SetColor redraws it, and playAnim uses it as the
    /// crossfade start.
    /// </summary>
    protected pAnimationBatch lastBatch;
    
	// Animations items
    protected Dictionary<string, bool> animateAlways;
    /// <summary>
    /// Per-animation caches filled lazily by the matching get methods; each holds copies bound to
    /// this animator's objects.
    /// </summary>
    protected Dictionary<pAnimationData, pAnimationInitialFrame[]> animationInitialStates;
    protected Dictionary<pAnimationData, pAnimationTimeline[]> animationTimelines;
    protected Dictionary<pAnimationData, pAnimationTimeline[]> animationAlwaysAnimateTimelines;
    protected Dictionary<pAnimationData, pAnimationInitialFrame[]> animationAlwaysAnimateInitialStates;
    protected List<CrossfadeItem> crossfadeItems;
	
    /// <summary>
    /// Mirror of the child hierarchy that batchAnimation poses and getBatchData flattens, so baking
    /// never moves the real transforms.
    /// </summary>
    protected pVirtualObject virtualHierarchy;
    protected Dictionary<string, pVirtualObject> virtualObjectMapping;
    protected List<pVirtualObject> sortedVirtualObjects;
	
	// States
    protected bool initialized;
    /// <summary>
    /// When true, baked frames come from the shared pAnimatorCache; when false, each playAnim call
    /// starts an empty cache.
    /// </summary>
    protected bool useCache = true;
    
    private void OnBecameVisible() 
	{
        this.isVisible = true;
    }
    
    private void OnBecameInvisible() 
	{
        this.isVisible = false;
    }
    
    /// <summary>
    /// Reads and writes the enabled flag of this object's MeshRenderer; with no renderer, get
    /// returns false and set does nothing.
    /// </summary>
    public bool Enabled 
	{
        get 
		{
            if (this.GetComponent<MeshRenderer>() == null) 
			{
                return false;
            }
            return this.GetComponent<MeshRenderer>().enabled;
        }
        set 
		{
            if (this.GetComponent<MeshRenderer>() != null) 
			{
                this.GetComponent<MeshRenderer>().enabled = value;
            }
        }
    }
    
    private void Awake() 
	{
        // A second call through Init or Unity must not rebuild the maps or add a second
        // MeshFilter.
        if (this.initialized) 
		{
            return;
        }
        this.queue = new List<QueueItem>();
        this.anim = null;
        this.animPaused = false;
        this.objectMapping = new Dictionary<string, GameObject>();
        this.animationInitialStates = new Dictionary<pAnimationData, pAnimationInitialFrame[]>();
        this.animationTimelines = new Dictionary<pAnimationData, pAnimationTimeline[]>();
        this.animationAlwaysAnimateTimelines = new Dictionary<pAnimationData, pAnimationTimeline[]>();
        this.animationAlwaysAnimateInitialStates = new Dictionary<pAnimationData, pAnimationInitialFrame[]>();
        this.crossfadeItems = new List<CrossfadeItem>();
        this.virtualObjectMapping = new Dictionary<string, pVirtualObject>();
        // If the root itself is returned, getGameObjectName stores it under
        // pAnimationGameObject.ROOT; children with equal names overwrite each other and the last
        // one wins.
        foreach (GameObject child in Utils.GetAllChildren(base.gameObject)) 
		{
            string gameObjectName = this.getGameObjectName(child);
            this.objectMapping[gameObjectName] = child;
        }
        this.animateAlways = new Dictionary<string, bool>();
        foreach (string name in this.animationCollection.data.animateAlways) 
		{
            this.animateAlways[name] = true;
        }
        // Must run before the sorting below, because getVirtualObjectByName reads the mapping it
        // fills.
        this.getVirtualHierarchy();
        this.sortedObjects = new List<string>();
        this.sortedVirtualObjects = new List<pVirtualObject>();
        List<GameObject> initialObjects = new List<GameObject>();
        // Several initial frames (position, rotation, scale, sprite) can name the same object, so
        // the Contains check keeps one entry per object.
        foreach (pAnimationInitialFrame frame in this.animationCollection.data.initialState) 
		{
            GameObject objectByName = Utils.GetObjectByName(base.gameObject, frame.gameObjectName);
            if (objectByName != null && !initialObjects.Contains(objectByName)) 
			{
                initialObjects.Add(objectByName);
            }
        }
        // The comparer returns 1 when x.z <= y.z, so larger z sorts first: z values 3, 1, 2 become
        // 3, 2, 1, and getBatchData emits triangles in that order.
        initialObjects.Sort((GameObject x, GameObject y) => (x.transform.position.z <= y.transform.position.z) ? 1 : -1);
        foreach (GameObject initialObject in initialObjects) 
		{
            this.sortedObjects.Add(initialObject.name);
            pVirtualObject virtualObjectByName = this.getVirtualObjectByName(initialObject.name);
            if (virtualObjectByName != null) 
			{
                this.sortedVirtualObjects.Add(virtualObjectByName);
            }
            // With batching disabled, every sorted object is marked always-animated, so all
            // animation is done on the real transforms.
            if (this.animationCollection.data.doNotBatch) 
			{
                this.animateAlways[initialObject.name] = true;
            }
        }
        if (!this.animationCollection.data.doNotBatch) 
		{
            // Seeds the mesh with frame 0 of the first animation in the collection, baking and
            // caching that frame if the cache has none yet.
            pAnimatorCache.pAnimatorCachedAnimation cachedAnimation = this.getBatchedAnimation(this.animationCollection.data.anims[0]);
            pAnimationBatch batchedFrame = cachedAnimation.GetBatchedFrame(0);
            if (batchedFrame == null) 
			{
                batchedFrame = this.batchAnimation(this.animationCollection.data.anims[0], 0);
                cachedAnimation.SetBatchedFrame(0, batchedFrame);
            }
            this.initBatchObject(batchedFrame);
            foreach (GameObject child in Utils.GetAllChildren(base.gameObject)) 
			{
                // The combined mesh now draws these sprites, so each child sprite is hidden and
                // deactivated; names ending with "XXX" keep their own renderers.
                if (child != base.gameObject && child.GetComponent<tk2dBaseSprite>() != null && !child.name.EndsWith("XXX")) 
				{
                    child.GetComponent<MeshRenderer>().enabled = false;
                    Utils.ObjectActive(child, false);
                }
            }
        }
        this.initialized = true;
    }
    
    /// <summary>
    /// With useCache, the shared cache is keyed by collection name and animation, so animators
    /// using the same collection share baked frames; otherwise a fresh, empty cache is returned on
    /// each call.
    /// </summary>
    protected pAnimatorCache.pAnimatorCachedAnimation getBatchedAnimation(pAnimationData anim)
	{
        if (this.useCache)
		{
            return pAnimatorCache.Instance.GetBatchedAnimation(this.animationCollection.name, anim);
        }
        return new pAnimatorCache.pAnimatorCachedAnimation(anim);
    }
    
    /// <summary>
    /// Runs Awake's setup on demand; later calls return at once because of the initialized flag.
    /// </summary>
    public void Init()
	{
        this.Awake();
    }
    
    /// <summary>
    /// Tints every child sprite, then redraws the last batch; the old first vertex colour no longer
    /// equals meshColor, so updateBatchedMesh rewrites all colours.
    /// </summary>
    public void SetColor(Color color) 
	{
        this.meshColor = color;
        foreach (tk2dBaseSprite sprite in base.gameObject.GetComponentsInChildren<tk2dBaseSprite>()) 
		{
            sprite.color = color;
        }
        if (this.lastBatch != null) 
		{
            this.updateBatchedMesh(this.lastBatch);
        }
    }
    
    /// <summary>
    /// Replaces any tint with white at the given alpha, e.g. 0.5 gives (1, 1, 1, 0.5).
    /// </summary>
    public void SetAlpha(float alpha)
	{
        this.SetColor(new Color(1f, 1f, 1f, alpha));
    }
    
    /// <summary>
    /// Creates the mesh on first use, then replaces its geometry with the batch and reuses or
    /// rewrites the vertex colours.
    /// </summary>
    protected void updateBatchedMesh(pAnimationBatch batch) 
	{
        if (this.batchMesh == null) 
		{
            this.batchMesh = new Mesh();
        }
        Color[] oldColors = null;
        // Colours are read before Clear, which would discard them.
        oldColors = this.batchMesh.colors;
        this.batchMesh.Clear();
        this.batchMesh.vertices = batch.vertices;
        this.batchMesh.uv = batch.uvs;
        this.batchMesh.triangles = batch.indices;
        // Old colours are reused only if the vertex count is unchanged and the first colour
        // already equals meshColor; after SetColor to red, the first colour is still white, so
        // every vertex is refilled.
        if (oldColors != null && oldColors.Length == batch.vertices.Length && oldColors.Length > 0 && oldColors[0] == this.meshColor) 
		{
            this.batchMesh.colors = oldColors;
        }
        else 
		{
            Color[] colors = new Color[this.batchMesh.vertices.Length];
            for (int i = 0; i < colors.Length; i++) 
			{
                colors[i] = this.meshColor;
            }
            this.batchMesh.colors = colors;
        }
        this.meshFilter.mesh = this.batchMesh;
        this.lastBatch = batch;
    }
    
    /// <summary>
    /// Adds the MeshFilter and MeshRenderer to the root and takes the material from the first
    /// sprite found under it, so at least one sprite must exist in the hierarchy.
    /// </summary>
    protected void initBatchObject(pAnimationBatch batch) 
	{
        tk2dBaseSprite sprite = base.gameObject.GetComponentInChildren<tk2dBaseSprite>();
        this.meshFilter = (MeshFilter)base.gameObject.AddComponent(typeof(MeshFilter));
        MeshRenderer meshRenderer = (MeshRenderer)base.gameObject.AddComponent(typeof(MeshRenderer));
        meshRenderer.sharedMaterial = sprite.GetComponent<MeshRenderer>().sharedMaterial;
        this.updateBatchedMesh(batch);
    }
    
    /// <summary>
    /// The root maps to pAnimationGameObject.ROOT, so animation data can address it whatever its
    /// object name is.
    /// </summary>
    protected string getGameObjectName(GameObject go) 
	{
        if (base.gameObject == go) 
		{
            return pAnimationGameObject.ROOT;
        }
        return go.name;
    }
    
    /// <summary>
    /// Linear search by exact name; the first match wins, and null is returned when none matches.
    /// </summary>
    protected pAnimationData getAnimationByName(string name) 
	{
        foreach (pAnimationData animData in this.animationCollection.data.anims) 
		{
            if (animData.name.Equals(name)) 
			{
                return animData;
            }
        }
        return null;
    }
    
    public bool Contains(string name) 
	{
        return this.getAnimationByName(name) != null;
    }
    
    /// <summary>
    /// Returns 0 for an unknown name, so callers cannot tell an unknown name from a zero-length
    /// animation.
    /// </summary>
    public float AnimationLength(string name) 
	{
        pAnimationData animationByName = this.getAnimationByName(name);
        if (animationByName == null) 
		{
            return 0f;
        }
        return animationByName.length;
    }
    
    /// <summary>
    /// For an unknown name nothing changes, and the queue is kept. Otherwise the animation starts
    /// at once and the queue is emptied afterwards, dropping pending animations and callbacks.
    /// </summary>
    public void Play(string name, float crossfade = 0f, bool random = false) 
	{
        pAnimationData animationByName = this.getAnimationByName(name);
        if (animationByName != null) 
		{
            this.playAnim(animationByName, crossfade, random);
            this.queue = new List<QueueItem>();
        }
    }
    
    /// <summary>
    /// Update runs immediately, so the item starts in this call when nothing is playing, unless
    /// Update returns early because the batched object is not visible.
    /// </summary>
    public void PlayQueued(string name, float crossfade = 0f, bool random = false)
	{
        this.queue.Add(new QueueItem(name, crossfade, random));
        this.Update();
    }
    
    /// <summary>
    /// The callback runs when the queue reaches it with nothing playing, which can be inside this
    /// call.
    /// </summary>
    public void QueueCallback(Action callback)
	{
        this.queue.Add(new QueueItem(callback));
        this.Update();
    }
    
    /// <summary>
    /// The setter is empty, so only the queue itself changes the count.
    /// </summary>
    public int QueueSize 
	{
        get 
		{
            return this.queue.Count;
        }
        private set {}
    }
    
    /// <summary>
    /// Write-only; it maps 0..1 onto the current animation, e.g. 0.5 on a 2-second animation sets
    /// animTime to 1. It takes effect at the next processAnim.
    /// </summary>
    public float Progress 
	{
        set 
		{
            float val = Mathf.Clamp01(value);
            if (this.anim != null) 
			{
                this.animTime = this.anim.length * val;
            }
        }
    }
    
    /// <summary>
    /// Processes with zero elapsed time; updateAnim still skips drawing when the frame index equals
    /// the last one drawn.
    /// </summary>
    public void Sample() 
	{
        if (this.anim != null) 
		{
            this.processAnim(0f);
        }
    }
    
    /// <summary>
    /// Has no effect when nothing is playing; playAnim clears the flag again.
    /// </summary>
    public void Pause() 
	{
        if (this.anim != null) 
		{
            this.animPaused = true;
        }
    }
    
    public void Resume() 
	{
        if (this.anim != null) 
		{
            this.animPaused = false;
        }
    }
    
    /// <summary>
    /// Clears the current animation and the queue; the mesh and objects keep the last pose drawn.
    /// </summary>
    public void Stop() 
	{
        if (this.anim != null) 
		{
            this.anim = null;
        }
        this.queue = new List<QueueItem>();
    }
    
    /// <summary>
    /// Returns an empty string when nothing is playing.
    /// </summary>
    public string CurrentAnimation
	{
        get 
		{
            return (this.anim != null) ? this.anim.name : string.Empty;
        }
    }
    
    public bool IsPlaying() 
	{
        return this.anim != null;
    }
    
    public bool IsPaused() 
	{
        return this.anim != null && this.animPaused;
    }
    
    /// <summary>
    /// Returns null for names not found in Awake's child scan.
    /// </summary>
    protected GameObject getGameObjectByName(string name) 
	{
        if (this.objectMapping.ContainsKey(name)) 
		{
            return this.objectMapping[name];
        }
        return null;
    }
    
    protected pVirtualObject getVirtualObjectByName(string name) 
	{
        if (this.virtualObjectMapping.ContainsKey(name)) 
		{
            return this.virtualObjectMapping[name];
        }
        return null;
    }
    
    protected void playAnim(pAnimationData anim, float crossfade, bool randomPosition) 
	{
        // anim and its cache are set before the object check below, which can null anim again.
        this.anim = anim;
        this.animBatched = this.getBatchedAnimation(anim);
        this.animAlwaysAnimateTimelines = this.getAnimationAlwaysAnimateTimelines(anim);
        if (anim.crossfadeDisabled) 
		{
            crossfade = 0f;
        }
        this.animTime = 0f;
        // A random start lies within the first 95% of the length, and such a start never
        // crossfades.
        if (randomPosition) 
		{
            crossfade = 0f;
            this.animTime = Utils.GetRandomFloat(0f, anim.length * 0.95f);
        }
        // The crossfade is capped at half the animation length, e.g. 1.5 seconds on a 2-second
        // animation becomes 1 second.
        float maxCrossfade = anim.length / 2f;
        if (crossfade > maxCrossfade) 
		{
            crossfade = maxCrossfade;
        }
        this.animCrossfadeLeft = crossfade;
        this.animCrossfadeTime = crossfade;
        this.animCrossfadeEnded = false;
        this.animRepeat = 0;
        this.animIsForward = true;
        this.animLastFrameIndex = -1;
        this.animPaused = false;
        
        // Check all game objects
        foreach (pAnimationGameObject animationGameObject in anim.gameObjects) 
		{
            // If any object is missing, playback is cancelled: anim becomes null, and the next
            // Update moves on to the next queued item.
            if (this.getGameObjectByName(animationGameObject.name) == null) 
			{
                this.anim = null;
                return;
            }
        }
        // The batched crossfade starts from the last mesh drawn or, when none exists, from the
        // vertices read back from the mesh filter.
        if (crossfade > 0f && !this.animationCollection.data.doNotBatch) 
		{
            this.crossfadeOrigin = this.lastBatch;
            if (this.crossfadeOrigin == null) 
			{
                this.crossfadeOrigin = this.getBatchDataBatchedObject();
            }
        }
        if (crossfade > 0f) 
		{
            // The blend target is the frame at the crossfade's end time, e.g. 0.5 seconds at 30
            // fps gives frame 15, which is where animTime will be once the blend finishes.
            int frameIndex = Mathf.RoundToInt(this.animCrossfadeTime * this.animationCollection.data.fps);
            this.crossfadeItems = new List<CrossfadeItem>();
            // Keys are "object#type"; Add throws on a repeated key, so each pair may appear only
            // once across timelines and initial frames.
            Dictionary<string, bool> covered = new Dictionary<string, bool>();
            foreach (pAnimationTimeline timeline in this.getAnimationTimelines(anim)) 
			{
                // Only always-animated objects need CrossfadeItems, because the rest are blended
                // through the batched mesh.
                if (this.animateAlways.ContainsKey(timeline.gameObjectObj.name)) 
				{
                    pAnimationBakedFrame timelineFrame = this.getTimelineFrame(timeline, frameIndex);
                    CrossfadeItem item = new CrossfadeItem();
                    item.gameObject = timeline.gameObjectObj;
                    item.type = timeline.type;
                    item.frameFrom = this.getFrameFromObject(item.gameObject, timeline.type);
                    item.frameTo = timelineFrame;
                    this.crossfadeItems.Add(item);
                }
                covered.Add(timeline.gameObjectObj.name + "#" + timeline.type.ToString(), true);
            }
            // Properties this animation does not animate are blended toward their initial values.
            foreach (pAnimationInitialFrame initialFrame in this.getAnimationInitialStates(anim)) 
			{
                if (this.animateAlways.ContainsKey(initialFrame.gameObjectName) && !covered.ContainsKey(initialFrame.gameObjectName + "#" + initialFrame.type.ToString())) 
				{
                    pAnimationBakedFrame bakedFrame = this.initialFrameToBakedFrame(initialFrame);
                    CrossfadeItem item = new CrossfadeItem();
                    item.gameObject = initialFrame.gameObjectObj;
                    item.type = initialFrame.type;
                    item.frameFrom = this.getFrameFromObject(item.gameObject, initialFrame.type);
                    item.frameTo = bakedFrame;
                    this.crossfadeItems.Add(item);
                }
                covered.Add(initialFrame.gameObjectName + "#" + initialFrame.type.ToString(), true);
            }
        }
        // Draws the first frame at once instead of waiting for the next Update.
        this.processAnim(0f);
    }
    
    /// <summary>
    /// Timelines of always-animated objects only, bound to this animator's real and virtual
    /// objects; the new timelines share the source keyframe and baked-frame arrays. The result is
    /// cached per animation.
    /// </summary>
    protected pAnimationTimeline[] getAnimationAlwaysAnimateTimelines(pAnimationData anim) 
	{
        if (this.animationAlwaysAnimateTimelines.ContainsKey(anim)) 
		{
            return this.animationAlwaysAnimateTimelines[anim];
        }
        List<pAnimationTimeline> result = new List<pAnimationTimeline>();
        foreach (pAnimationGameObject animObject in anim.gameObjects) 
		{
            GameObject gameObjectByName = this.getGameObjectByName(animObject.name);
            if (this.animateAlways.ContainsKey(animObject.name)) 
			{
                foreach (pAnimationTimeline timeline in animObject.timelines) 
				{
                    pAnimationTimeline copy = new pAnimationTimeline();
                    copy.type = timeline.type;
                    copy.gameObjectObj = gameObjectByName;
                    copy.gameObjectVirtual = this.getVirtualObjectByName(animObject.name);
                    copy.keyframes = timeline.keyframes;
                    copy.bakedFrames = timeline.bakedFrames;
                    result.Add(copy);
                }
            }
        }
        this.animationAlwaysAnimateTimelines[anim] = result.ToArray();
        return this.animationAlwaysAnimateTimelines[anim];
    }
    
    /// <summary>
    /// The list is built only from the collection's initial state, so the cached entry holds the
    /// same frames for every animation.
    /// </summary>
    protected pAnimationInitialFrame[] getAnimationAlwaysAnimateInitialStates(pAnimationData anim) 
	{
        if (this.animationAlwaysAnimateInitialStates.ContainsKey(anim)) 
		{
            return this.animationAlwaysAnimateInitialStates[anim];
        }
        List<pAnimationInitialFrame> result = new List<pAnimationInitialFrame>();
        foreach (pAnimationInitialFrame initialFrame in this.animationCollection.data.initialState) 
		{
            if (this.animateAlways.ContainsKey(initialFrame.gameObjectName)) 
			{
                pAnimationInitialFrame copy = new pAnimationInitialFrame();
                copy.CopyFrom(initialFrame);
                copy.gameObjectObj = this.getGameObjectByName(copy.gameObjectName);
                copy.gameObjectVirtual = this.getVirtualObjectByName(copy.gameObjectName);
                result.Add(copy);
            }
        }
        this.animationAlwaysAnimateInitialStates[anim] = result.ToArray();
        return this.animationAlwaysAnimateInitialStates[anim];
    }
    
    /// <summary>
    /// Initial frames for the object-property pairs the animation has no timeline for;
    /// batchAnimation uses them to reset properties a previous animation may have moved. Add throws
    /// if one object has two timelines of the same type.
    /// </summary>
    protected pAnimationInitialFrame[] getAnimationInitialStates(pAnimationData anim) 
	{
        if (this.animationInitialStates.ContainsKey(anim)) 
		{
            return this.animationInitialStates[anim];
        }
        Dictionary<string, bool> animated = new Dictionary<string, bool>();
        foreach (pAnimationGameObject animObject in anim.gameObjects) 
		{
            foreach (pAnimationTimeline timeline in animObject.timelines) 
			{
                animated.Add(animObject.name + "#" + timeline.type.ToString(), true);
            }
        }
        List<pAnimationInitialFrame> result = new List<pAnimationInitialFrame>();
        foreach (pAnimationInitialFrame initialFrame in this.animationCollection.data.initialState) 
		{
            if (!animated.ContainsKey(initialFrame.gameObjectName + "#" + initialFrame.type.ToString())) 
			{
                pAnimationInitialFrame copy = new pAnimationInitialFrame();
                copy.CopyFrom(initialFrame);
                copy.gameObjectObj = this.getGameObjectByName(copy.gameObjectName);
                copy.gameObjectVirtual = this.getVirtualObjectByName(copy.gameObjectName);
                result.Add(copy);
            }
        }
        this.animationInitialStates[anim] = result.ToArray();
        return this.animationInitialStates[anim];
    }
    
    /// <summary>
    /// All timelines of the animation, bound to real and virtual objects and cached per animation.
    /// </summary>
    protected pAnimationTimeline[] getAnimationTimelines(pAnimationData anim) 
	{
        if (this.animationTimelines.ContainsKey(anim)) 
		{
            return this.animationTimelines[anim];
        }
        List<pAnimationTimeline> result = new List<pAnimationTimeline>();
        foreach (pAnimationGameObject animObject in anim.gameObjects) 
		{
            GameObject gameObjectByName = this.getGameObjectByName(animObject.name);
            foreach (pAnimationTimeline timeline in animObject.timelines) 
			{
                pAnimationTimeline copy = new pAnimationTimeline();
                copy.type = timeline.type;
                copy.gameObjectObj = gameObjectByName;
                copy.gameObjectVirtual = this.getVirtualObjectByName(animObject.name);
                copy.keyframes = timeline.keyframes;
                copy.bakedFrames = timeline.bakedFrames;
                result.Add(copy);
            }
        }
        this.animationTimelines[anim] = result.ToArray();
        return this.animationTimelines[anim];
    }
    
    /// <summary>
    /// Poses the virtual hierarchy for one frame, resetting un-animated properties first and then
    /// applying every timeline, then flattens it into a batch. SpriteName frames call SetSprite on
    /// the real sprite component, because virtual objects hold that component.
    /// </summary>
    protected pAnimationBatch batchAnimation(pAnimationData anim, int frameIndex) 
	{
        foreach (pAnimationInitialFrame initialFrame in this.getAnimationInitialStates(anim)) 

		{
            // Initial frames whose object was not found in the child scan are skipped.
            if (initialFrame.gameObjectObj != null) 
			{
                pAnimationBakedFrame key = this.initialFrameToBakedFrame(initialFrame);
                this.updateVirtualGameObjectState(initialFrame.gameObjectVirtual, initialFrame.type, key);
            }
        }
        foreach (pAnimationTimeline timeline in this.getAnimationTimelines(anim)) 
		{
            pAnimationBakedFrame timelineFrame = this.getTimelineFrame(timeline, frameIndex);
            this.updateVirtualGameObjectState(timeline.gameObjectVirtual, timeline.type, timelineFrame);
        }        
        return this.getBatchData();
    }
    
    /// <summary>
    /// Snapshots the object's local transform and its sprite component, if it has one.
    /// </summary>
    protected pVirtualObject objectToVirtual(GameObject go) 
	{
        return new pVirtualObject
		{
            position = go.transform.localPosition,
            rotation = go.transform.localRotation,
            scale = go.transform.localScale,
            gameObject = go,
            name = go.name,
            sprite = go.GetComponent<tk2dBaseSprite>()
        };
    }
    
    /// <summary>
    /// Built once; later calls return the same tree.
    /// </summary>
    protected pVirtualObject getVirtualHierarchy() 
	{
        if (this.virtualHierarchy == null) 
		{
            this.virtualHierarchy = this.getVirtualObjects(null, base.gameObject);
        }
        return this.virtualHierarchy;
    }
    
    /// <summary>
    /// Depth-first walk that links parent and children and registers each node by object name; the
    /// root is registered under its own name, and a later duplicate name replaces an earlier one.
    /// </summary>
    protected pVirtualObject getVirtualObjects(pVirtualObject parent, GameObject go) 
	{
        pVirtualObject virtualObject = this.objectToVirtual(go);
        this.virtualObjectMapping[virtualObject.name] = virtualObject;
        virtualObject.parent = parent;
        List<pVirtualObject> children = new List<pVirtualObject>();
        foreach (Transform child in go.transform) 
		{
            children.Add(this.getVirtualObjects(virtualObject, child.gameObject));
        }
        virtualObject.children = children.ToArray();
        return virtualObject;
    }
    
    /// <summary>
    /// Flattens the posed sprites, in sortedVirtualObjects order, into one vertex, uv and index
    /// list.
    /// </summary>
    protected pAnimationBatch getBatchData() 
	{
        pAnimationBatch batch = new pAnimationBatch();
        List<Vector3> vertices = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        List<int> indices = new List<int>();
        foreach (pVirtualObject virtualObject in this.sortedVirtualObjects) 
		{
            if (virtualObject.sprite != null) 
			{
                tk2dSpriteDefinition def = virtualObject.sprite.Collection.spriteDefinitions[virtualObject.sprite.spriteId];
                Vector3[] positions = new Vector3[def.positions.Length];
                int[] spriteIndices = new int[def.indices.Length];
                for (int i = 0; i < def.positions.Length; i++) 
				{
                    // Sprite-definition positions are multiplied by the sprite's own scale before
                    // any transform.
                    positions[i] = new Vector3(def.positions[i].x * virtualObject.sprite.scale.x, def.positions[i].y * virtualObject.sprite.scale.y, def.positions[i].z * virtualObject.sprite.scale.z);
                }
                foreach (var uv in def.uvs) 
				{
                    uvs.Add(uv);
                }
                for (int j = 0; j < def.indices.Length; j++) 
				{
                    // Indices are shifted by the vertices already emitted, e.g. a second quad
                    // after 4 vertices uses 4 to 7.
                    spriteIndices[j] = def.indices[j] + vertices.Count;
                }
                Matrix4x4 matrix = Matrix4x4.TRS(virtualObject.position, virtualObject.rotation, virtualObject.scale);
                pVirtualObject ancestor = virtualObject;
                // Parent matrices are multiplied on the left, but the topmost ancestor (the root)
                // is skipped, so vertices end up in the root's local space, where the MeshFilter
                // draws them.
                while (ancestor.parent != null) 
				{
                    ancestor = ancestor.parent;
                    if (ancestor.parent != null) 
					{
                        Matrix4x4 rhs = Matrix4x4.TRS(ancestor.position, ancestor.rotation, ancestor.scale);
                        matrix = rhs * matrix;
                    }
                }
                foreach (Vector3 point in positions) 
				{
                    vertices.Add(matrix.MultiplyPoint(point));
                }
                foreach (int index in spriteIndices) 
				{
                    indices.Add(index);
                }
            }
        }
        batch.vertices = vertices.ToArray();
        batch.uvs = uvs.ToArray();
        batch.indices = indices.ToArray();
        return batch;
    }
    
    /// <summary>
    /// Copies the current mesh's vertices and uvs; indices are left unset, since interpolateBatches
    /// takes indices from its target.
    /// </summary>
    protected pAnimationBatch getBatchDataBatchedObject()
	{
        pAnimationBatch batch = new pAnimationBatch();
        Mesh mesh = this.meshFilter.mesh;
        if (mesh != null) 
		{
            batch.vertices = new List<Vector3>(mesh.vertices).ToArray();
            batch.uvs = new List<Vector2>(mesh.uv).ToArray();
        }
        return batch;
    }
    
    /// <summary>
    /// Advances the playhead by deltaTime and applies the repeat mode; callers must ensure anim is
    /// not null.
    /// </summary>
    protected void processAnim(float deltaTime) 
	{
        if (this.animIsForward) 
		{
            this.animTime += deltaTime;
            // The crossfade counts down only while playing forward.
            if (this.animCrossfadeLeft > 0f) 
			{
                this.animCrossfadeLeft -= deltaTime;
                if (this.animCrossfadeLeft <= 0f) 
				{
                    this.animCrossfadeEnded = true;
                }
            }
            if (this.animTime > this.anim.length) 
			{
                if (this.anim.repeatMode == pAnimationData.RepeatMode.Once) 
				{
                    // Once: clamp to the end, draw the final frame and stop, so the next Update
                    // can start a queued item.
                    this.animTime = this.anim.length;
                    this.updateAnim();
                    this.anim = null;
                }
                else if (this.anim.repeatMode == pAnimationData.RepeatMode.Twice) 
				{
                    // Twice: the first overshoot wraps, e.g. length 2 and time 2.3 become 0.3; the
                    // second overshoot stops like Once.
                    if (this.animRepeat == 0) 
					{
                        this.animRepeat++;
                        while (this.animTime > this.anim.length) 
						{
                            this.animTime -= this.anim.length;
                        }
                        this.updateAnim();
                    }
                    else 
					{
                        this.animTime = this.anim.length;
                        this.updateAnim();
                        this.anim = null;
                    }
                }
                else if (this.anim.repeatMode == pAnimationData.RepeatMode.Forever) 
				{
                    while (this.animTime > this.anim.length) 
					{
                        this.animTime -= this.anim.length;
                    }
                    this.updateAnim();
                }
                else if (this.anim.repeatMode == pAnimationData.RepeatMode.PingPong) 
				{
                    // PingPong wraps and then mirrors: with length 2, a time of 2.3 becomes 0.3
                    // and then 1.7, and playback turns backward.
                    while (this.animTime > this.anim.length) 
					{
                        this.animTime -= this.anim.length;
                    }
                    this.animTime = this.anim.length - this.animTime;
                    this.updateAnim();
                    this.animIsForward = false;
                }
            }
            else 
			{
                this.updateAnim();
            }
        }
        else 
		{
            this.animTime -= deltaTime;
            // Going backward past 0 clamps to 0 and draws frame 0; PingPong then stops, so it
            // plays exactly one forward-and-back pass.
            if (this.animTime < 0f) 
			{
                this.animTime = 0f;
                this.animIsForward = true;
                this.updateAnim();
                if (this.anim.repeatMode == pAnimationData.RepeatMode.PingPong) 
				{
                    this.anim = null;
                }
            }
            else 
			{
                this.updateAnim();
            }
        }
    }
    
    /// <summary>
    /// Reads the real object's current value for one property; rotation is stored as Euler angles,
    /// and a missing sprite or other type leaves the frame empty.
    /// </summary>
    protected pAnimationBakedFrame getFrameFromObject(GameObject go, pAnimationTimeline.TimelineType type) 
	{
        pAnimationBakedFrame frame = new pAnimationBakedFrame();
        if (type == pAnimationTimeline.TimelineType.Position) 
		{
            frame.vec3 = go.transform.localPosition;
        }
        else if (type == pAnimationTimeline.TimelineType.Rotation) 
		{
            frame.vec3 = go.transform.localRotation.eulerAngles;
        }
        else if (type == pAnimationTimeline.TimelineType.Scale) 
		{
            frame.vec3 = go.transform.localScale;
        }
        else if (type == pAnimationTimeline.TimelineType.SpriteName) 
		{
            tk2dBaseSprite sprite = go.GetComponent<tk2dBaseSprite>();
            if (sprite != null) 
			{
                frame.str = sprite.GetSpriteNameById(sprite.spriteId);
            }
        }
        return frame;
    }
    
    /// <summary>
    /// Position and scale blend linearly per axis. Rotation uses Slerp, so 350 to 10 degrees turns
    /// 20 degrees through 0 instead of 340 back. Sprite names switch to the target immediately.
    /// </summary>
    protected pAnimationBakedFrame interpolateFrames(pAnimationTimeline.TimelineType type, pAnimationBakedFrame left, pAnimationBakedFrame right, float val) 
	{
        pEasing.EasingObject easingObject = new pEasing.EasingObject(pEasing.EaseType.linear, val);
        pAnimationBakedFrame frame = new pAnimationBakedFrame();
        if (type == pAnimationTimeline.TimelineType.Position || type == pAnimationTimeline.TimelineType.Scale) 
		{
            frame.vec3 = new Vector3(easingObject.Get(left.vec3.x, right.vec3.x), easingObject.Get(left.vec3.y, right.vec3.y), easingObject.Get(left.vec3.z, right.vec3.z));
        }
        else if (type == pAnimationTimeline.TimelineType.Rotation) 
		{
            Quaternion a = Quaternion.Euler(left.vec3);
            Quaternion b = Quaternion.Euler(right.vec3);
            frame.vec3 = Quaternion.Slerp(a, b, val).eulerAngles;
        }
        else if (type == pAnimationTimeline.TimelineType.SpriteName) 
		{
            frame.str = right.str;
        }
        return frame;
    }
    
    /// <summary>
    /// Same as updateGameObjectState but on the virtual copy; only the sprite name reaches a real
    /// component.
    /// </summary>
    protected void updateVirtualGameObjectState(pVirtualObject obj, pAnimationTimeline.TimelineType type, pAnimationBakedFrame key) 
	{
        if (type == pAnimationTimeline.TimelineType.Position) 
		{
            obj.position = key.vec3;
        }
        else if (type == pAnimationTimeline.TimelineType.Rotation) 
		{
            obj.rotation = Quaternion.Euler(key.vec3);
        }
        else if (type == pAnimationTimeline.TimelineType.Scale) 
		{
            obj.scale = key.vec3;
        }
        else if (type == pAnimationTimeline.TimelineType.SpriteName) 
		{
            if (obj.sprite != null) 
			{
                obj.sprite.SetSprite(key.str);
            }
        }
    }
    
    /// <summary>
    /// Writes one baked property to the real object's local transform or sprite.
    /// </summary>
    protected void updateGameObjectState(GameObject go, pAnimationTimeline.TimelineType type, pAnimationBakedFrame key) 
	{
        if (type == pAnimationTimeline.TimelineType.Position) 
		{
            go.transform.localPosition = key.vec3;
        }
        else if (type == pAnimationTimeline.TimelineType.Rotation) 
		{
            go.transform.localRotation = Quaternion.Euler(key.vec3);
        }
        else if (type == pAnimationTimeline.TimelineType.Scale) 
		{
            go.transform.localScale = key.vec3;
        }
        else if (type == pAnimationTimeline.TimelineType.SpriteName) 
		{
            tk2dBaseSprite sprite = go.GetComponent<tk2dBaseSprite>();
            if (sprite != null) 
			{
                sprite.SetSprite(key.str);
            }
        }
    }
    
    protected pAnimationBakedFrame initialFrameToBakedFrame(pAnimationInitialFrame init) 
	{
        return new pAnimationBakedFrame
		{
            vec3 = init.vec3,
            str = init.str
        };
    }
    
    /// <summary>
    /// Like updateGameObjectState, but it also calls Build after changing the sprite.
    /// </summary>
    protected void updateGameObjectInitialState(GameObject go, pAnimationInitialFrame key) 
	{
        if (key.type == pAnimationTimeline.TimelineType.Position) 
		{
            go.transform.localPosition = key.vec3;
        }
        else if (key.type == pAnimationTimeline.TimelineType.Rotation) 
		{
            go.transform.localRotation = Quaternion.Euler(key.vec3);
        }
        else if (key.type == pAnimationTimeline.TimelineType.Scale) 
		{
            go.transform.localScale = key.vec3;
        }
        else if (key.type == pAnimationTimeline.TimelineType.SpriteName) 
		{
            tk2dBaseSprite sprite = go.GetComponent<tk2dBaseSprite>();
            if (sprite != null) 
			{
                sprite.SetSprite(key.str);
                sprite.Build();
            }
        }
    }
    
    /// <summary>
    /// Clamps out-of-range indices, e.g. frame 31 on a 30-frame timeline reads frame 29.
    /// </summary>
    protected pAnimationBakedFrame getTimelineFrame(pAnimationTimeline timeline, int frame) 
	{
        frame = Mathf.Clamp(frame, 0, timeline.bakedFrames.Length - 1);
        return timeline.bakedFrames[frame];
    }

    /// <summary>
    /// Blends vertex by vertex only when both batches have the same vertex count; otherwise it
    /// jumps straight to the target. UVs and indices always come from the target.
    /// </summary>
    protected pAnimationBatch interpolateBatches(pAnimationBatch left, pAnimationBatch right, float val) 
	{
        pAnimationBatch batch = new pAnimationBatch();
        pEasing.EasingObject easingObject = new pEasing.EasingObject(pEasing.EaseType.linear, val);
        if (left.vertices.Length == right.vertices.Length) {
            batch.vertices = new Vector3[left.vertices.Length];
            for (int i = 0; i < batch.vertices.Length; i++) {
                batch.vertices[i] = new Vector3(easingObject.Get(left.vertices[i].x, right.vertices[i].x), easingObject.Get(left.vertices[i].y, right.vertices[i].y), easingObject.Get(left.vertices[i].z, right.vertices[i].z));
            }
        }
        else {
            batch.vertices = right.vertices;
        }
        batch.uvs = right.uvs;
        batch.indices = right.indices;
        return batch;
    }
    
    /// <summary>
    /// Bakes and stores a frame on a cache miss, so each frame is built once per cache.
    /// </summary>
    protected pAnimationBatch getCachedBatch(pAnimationData anim, int frame) 
	{
        pAnimationBatch batch = this.animBatched.GetBatchedFrame(frame);
        if (batch == null) 
		{
            batch = this.batchAnimation(anim, frame);
            this.animBatched.SetBatchedFrame(frame, batch);
        }
        return batch;
    }
    
    protected void updateAnim() 
	{
        // During a crossfade, the target frame is fixed and the blend is redrawn on every call:
        // with a total of 0.5 and 0.2 left, the factor is 0.6.
        if (this.animCrossfadeLeft > 0f) 
		{
            int frame = Mathf.RoundToInt(this.animCrossfadeTime * this.animationCollection.data.fps);
            pAnimationBatch batch = this.getCachedBatch(this.anim, frame);
            if (!this.animationCollection.data.doNotBatch) 
			{
                this.updateBatchedMesh(this.interpolateBatches(this.crossfadeOrigin, batch,
                (this.animCrossfadeTime - this.animCrossfadeLeft) / this.animCrossfadeTime));
            }
            foreach (CrossfadeItem crossfadeItem in this.crossfadeItems) 
			{
                pAnimationBakedFrame baked = this.interpolateFrames(crossfadeItem.type, crossfadeItem.frameFrom, crossfadeItem.frameTo,
                (this.animCrossfadeTime - this.animCrossfadeLeft) / this.animCrossfadeTime);
                this.updateGameObjectState(crossfadeItem.gameObject, crossfadeItem.type, baked);
            }
        }
        else 
		{
            // Runs once when the crossfade ends, putting always-animated objects back to their
            // initial state before the timeline values are applied.
            if (this.animCrossfadeEnded)
			{
                this.animCrossfadeEnded = false;
                foreach (pAnimationInitialFrame initialFrame in this.getAnimationAlwaysAnimateInitialStates(this.anim)) 

				{
                    this.updateGameObjectInitialState(initialFrame.gameObjectObj, initialFrame);
                }
            }
            int frame = Mathf.RoundToInt(this.animTime * this.animationCollection.data.fps);
            // Draws only when the frame index changes; the crossfade branch never sets
            // animLastFrameIndex, so the first call after it always draws.
            if (frame != this.animLastFrameIndex) 
			{
                this.animLastFrameIndex = frame;
                pAnimationBatch batch = this.getCachedBatch(this.anim, frame);
                if (!this.animationCollection.data.doNotBatch) 
				{
                    this.updateBatchedMesh(batch);
                }
                foreach (pAnimationTimeline timeline in this.animAlwaysAnimateTimelines) 
				{
                    pAnimationBakedFrame timelineFrame = this.getTimelineFrame(timeline, frame);
                    this.updateGameObjectState(timeline.gameObjectObj, timeline.type, timelineFrame);
                }
            }
        }
    }
    
    private void Update() 
	{
        // An invisible batched object does not advance or drain its queue.
        if (!this.isVisible && !this.animationCollection.data.doNotBatch) 
		{
            return;
        }
        // Callbacks and unknown names are consumed until an animation is started; a callback may
        // queue more items, and those are handled in the same loop.
        while (this.anim == null && this.queue.Count > 0)
		{
            QueueItem queueItem = this.queue[0];
            this.queue.RemoveAt(0);
            if (queueItem.callback != null) 
			{
                queueItem.callback();
            }
            else 
			{
                pAnimationData animationByName = this.getAnimationByName(queueItem.name);
                if (animationByName != null) 
				{
                    this.playAnim(animationByName, queueItem.crossfade, queueItem.randomPosition);
                    // Stops after the first play attempt, even if playAnim cancelled it because of
                    // a missing object.
                    break;
                }
            }
        }
        if (this.anim != null && !this.animPaused) 
		{
            // Time advances only while the renderer is visible, unless batching is disabled.
            if ((this.GetComponent<MeshRenderer>() != null && this.GetComponent<MeshRenderer>().isVisible) || this.animationCollection.data.doNotBatch) 
			{
                this.processAnim(Time.deltaTime);
            }
        }
    }
}
