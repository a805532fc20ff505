/*
 * Serializable data classes that describe an animation collection. A collection holds animations,
 * each animation holds per-object timelines, and each timeline holds keyframes and baked frames,
 * while initial frames record starting values per object and timeline type. Each class has a
 * CopyFrom that deep-copies by allocating new arrays and new element objects, so the copy and the
 * source share no arrays. A null array in the source becomes an empty array. Fields marked
 * NonSerialized hold runtime links that CopyFrom leaves untouched.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

/********** *********/
/*** Public structs ***/
/********* **********/
[Serializable]
public class pAnimationCollectionDefinition
{
    public bool doNotBatch = false;
    public float scale = 1;
    public int fps = 50;
    
    // Animation
    public pAnimationData[] anims = new pAnimationData[0];
    
	// Initial state of game objects
	public pAnimationInitialFrame[] initialState = new pAnimationInitialFrame[0];
	
	public string[] animateAlways = new string[0];
    
    /// <summary>
    /// Every source array element must be non-null, because CopyFrom is called on it; a null
    /// element throws NullReferenceException partway through and leaves this object half copied.
    /// </summary>
    public void CopyFrom(pAnimationCollectionDefinition src)
    {
        scale = src.scale;
        fps = src.fps;
        
    	anims = new pAnimationData[src.anims == null ? 0 : src.anims.Length];
    	for(int i=0; i<anims.Length; i++) {
    		anims[i] = new pAnimationData();
    		anims[i].CopyFrom(src.anims[i]);
    	}
    	
    	initialState = new pAnimationInitialFrame[src.initialState == null ? 0 : src.initialState.Length];
    	for(int i=0; i<initialState.Length; i++) {
    		initialState[i] = new pAnimationInitialFrame();
    		initialState[i].CopyFrom(src.initialState[i]);
    	}
    	
    	animateAlways = new string[src.animateAlways == null ? 0 : src.animateAlways.Length];
    	for(int i=0; i<animateAlways.Length; i++) {
    		// Strings are immutable, so copying the references is enough for an independent copy.
    		animateAlways[i] = src.animateAlways[i];
    	}
    	
    	doNotBatch = src.doNotBatch;
    }
}


// Animation
[Serializable]
public class pAnimationData
{
    public enum RepeatMode {
        Once,
        Forever,
        PingPong,
        Twice
    }
    /// <summary>
    /// Lists the modes in declaration order, so an index into this list equals the enum's
    /// underlying value; for example, PingPong is at 2.
    /// </summary>
    static public List<RepeatMode> REPEAT_MODES = new List<RepeatMode>(new RepeatMode[] {
       RepeatMode.Once,
       RepeatMode.Forever,
       RepeatMode.PingPong,
       RepeatMode.Twice
    });
    
    public string name;
    public pAnimationGameObject[] gameObjects = new pAnimationGameObject[0];
    
    public float length;
    public int lengthFrames;
    
    public RepeatMode repeatMode = RepeatMode.Once;
    
    public bool crossfadeDisabled;
    
    /// <summary>
    /// Nested game objects are rebuilt with new instances, so editing the copy's timelines never
    /// changes the source animation.
    /// </summary>
    public void CopyFrom(pAnimationData src)
	{
		name = src.name;
		length = src.length;
		lengthFrames = src.lengthFrames;
		repeatMode = src.repeatMode;
		
		crossfadeDisabled = src.crossfadeDisabled;
        
    	gameObjects = new pAnimationGameObject[src.gameObjects == null ? 0 : src.gameObjects.Length];
    	for(int i=0; i<gameObjects.Length; i++) {
    		gameObjects[i] = new pAnimationGameObject();
    		gameObjects[i].CopyFrom(src.gameObjects[i]);
    	}
    }
}

[Serializable]
public class pAnimationGameObject
{
	public string name;
    public pAnimationTimeline[] timelines = new pAnimationTimeline[0];

    /// <summary>
    /// Static, so Unity does not serialize it; it is shared by every instance.
    /// </summary>
    public static string ROOT = "<ROOT>";

	public void CopyFrom(pAnimationGameObject src)
	{
		name = src.name;

    	timelines = new pAnimationTimeline[src.timelines == null ? 0 : src.timelines.Length];
    	for(int i=0; i<timelines.Length; i++) {
    		timelines[i] = new pAnimationTimeline();
    		timelines[i].CopyFrom(src.timelines[i]);
    	}
	}
}

[Serializable]
public class pAnimationTimeline
{
    public enum TimelineType {
        Position,
        Scale,
        Rotation,
        SpriteName
    }
    
    /// <summary>
    /// Lists the timeline types in declaration order, so an array index matches the enum's
    /// underlying value.
    /// </summary>
    public static TimelineType[] TIMELINE_TYPES = new TimelineType[] {
            TimelineType.Position,
            TimelineType.Scale,
            TimelineType.Rotation,
            TimelineType.SpriteName
        };
    
    public TimelineType type;
    public pAnimationKeyframe[] keyframes = new pAnimationKeyframe[0];
    public pAnimationBakedFrame[] bakedFrames = new pAnimationBakedFrame[0];
    
    /// <summary>
    /// These runtime references are not saved and are not copied by CopyFrom, so a freshly copied
    /// timeline has both set to null.
    /// </summary>
    [NonSerialized]
    public GameObject gameObjectObj;
    [NonSerialized]
    public pVirtualObject gameObjectVirtual;
    
	public void CopyFrom(pAnimationTimeline src)
	{
		type = src.type;

    	keyframes = new pAnimationKeyframe[src.keyframes == null ? 0 : src.keyframes.Length];
    	for(int i=0; i<keyframes.Length; i++) {
    		keyframes[i] = new pAnimationKeyframe();
    		keyframes[i].CopyFrom(src.keyframes[i]);
    	}
    	
    	bakedFrames = new pAnimationBakedFrame[src.bakedFrames == null ? 0 : src.bakedFrames.Length];
    	for(int i=0; i<bakedFrames.Length; i++) {
    		bakedFrames[i] = new pAnimationBakedFrame();
    		bakedFrames[i].CopyFrom(src.bakedFrames[i]);
    	}
	}
}

[Serializable]
public class pAnimationBakedFrame
{
	public Vector3 vec3;
	public string str;
	
	/// <summary>
	/// Vector3 is a struct, so assigning vec3 copies its components rather than sharing them.
	/// </summary>
	public void CopyFrom(pAnimationBakedFrame src)
	{
		vec3 = src.vec3;
		str = src.str;
	}
}

// Initial states
[Serializable]
public class pAnimationInitialFrame
{
	public Vector3 vec3;
	public string str;
	
	public string gameObjectName;
	
	/// <summary>
	/// These are not saved or copied, so only gameObjectName survives serialization and CopyFrom.
	/// </summary>
	[NonSerialized]
	public GameObject gameObjectObj;
	 [NonSerialized]
	public pVirtualObject gameObjectVirtual;
	
	public pAnimationTimeline.TimelineType type;
	
	public void CopyFrom(pAnimationInitialFrame src)
	{
		vec3 = src.vec3;
		str = src.str;
		gameObjectName = src.gameObjectName;
		type = src.type;
	}
}

// Keyframes
[Serializable]
public class pAnimationKeyframe
{
    public Vector3 vec3;
    public string str;
    public int time;
    /// <summary>
    /// A new keyframe starts with sine ease-in-out unless a value is assigned.
    /// </summary>
    public pEasing.EaseType easing = pEasing.EaseType.easeInOutSine;
    
	/// <summary>
	/// Copies every serialized field; vec3 is copied by value and str by reference.
	/// </summary>
	public void CopyFrom(pAnimationKeyframe src)
	{
		vec3 = src.vec3;
		str = src.str;
		time = src.time;
		easing = src.easing;
	}
	
}

/********** *********/
/*** Private structs ***/
/********* **********/
[Serializable]
public class pAnimationBatch
{
    public Vector3[] vertices;
    public Vector2[] uvs;
    public int[] indices;
}
