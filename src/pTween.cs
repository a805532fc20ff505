using UnityEngine;
using System;

/// <summary>
/// Component script (encapsule an object when effects occur) to handle a specific tweening occurrence during a period of time defined externally (via params).
/// For example, you can create a object which bounces * times within * period between polar opposite of each other.
/// </summary>
public class pTween : MonoBehaviour
{
	// Type of value to tween: int, float, Vector2, Vector3, spline and Color
	pTweenParams.ValueType valType;
	
	// Time period the operation is to run for
	float endTime;
	// Counter to know how much this should still continue
	float currentTime;
	// Easing method to use to transform the current value to the target value via the endTime
	pEasing.EasingMethod ease;
	// Method to invoke to update the GameObject on each update
	public string updateMethod;
	// Method to invoke once the pTween encapsulate effect has concluded (aka: pTween.Destroy(object))
	public string completeMethod;

	// These values are used to store start and target value, separated by pTween.ValueType
	int pFromInt;
	int pToInt;
	float pFromFloat;
	float pToFloat;
	Vector2 pFromVect2;
	Vector2 pToVect2;
	Vector3 pFromVect3;
	Vector3 pToVect3;
	BSplineAccess splineAccess;
	Color pFromColor;
	Color pToColor;

	/// <summary>
	/// Function used to add a new pTween component to a target gameobject and manipulate it using a set of param (pTweenParams)
	/// </summary>
	/// <param name="parent">Target gameobject to be tweened.</param>
	/// <param name="param">Params related to the tween operation being applied.</param>
	public static void AddTween(GameObject parent, pTweenParams param)
	{
		// Each call adds a separate component, so two tweens driving the same method fight each
		// frame until one is stopped.
		pTween instance = parent.AddComponent<pTween>();
		instance.Init(param);
	}
	
	/// <summary>
	/// Function used to remove/stop all unnecessary pTween (maybe not all situations) when moving into a din state or out of game or just before a strong overwrite action on the gameobject. Failure to do so almost always result in Tweening conflict (2 tween arguing for position).
	/// </summary>
	/// <param name="parent">Target gameobject to be stopped and removed pTween from destroyed</param>
	/// <param name="update">If you wish to target removal of a standing pTween, call target onUpdate method name. (If EXCLUDED, this will default to not-targetted and instead destroy everything).</param>
	public static void Stop(GameObject parent, string update = null)
	{
		pTween[] instances = parent.GetComponents<pTween>();
		if (update == null)
		{
			foreach (pTween inst in instances)
			{
				DestroyImmediate(inst);
			}
		}
		else
		{
			foreach (pTween inst in instances)
			{
				// Matches on the update method name. Tweens whose update method is null never
				// match and are kept.
				if (update.Equals(inst.OnUpdate))
					DestroyImmediate(inst);
			}
		}
	}
	
	public string OnUpdate
	{
		get { return updateMethod; }
		private set { updateMethod = value; }
	}
	
	// Initializing values, parameters and errors
	public void Init(pTweenParams param)
	{
		// valType is also set before any value is read, so updateTween always dispatches on this
		// tween's own type.
		currentTime = 0;
		
		try
		{
			endTime = param.pTime;
			updateMethod = param.pUpdate;
			completeMethod = param.pComplete;
			
			if (endTime <= 0)
			{
				// Any failure here, including a null param, an easing lookup error or this throw,
				// is caught below and removes the component. The tween then never sends update or
				// complete.
				throw new Exception("Invalid time");
			}
			
			// Type
			valType = param.pType;
			
			// Values
			if (param.pType == pTweenParams.ValueType.Float)
			{
				pFromFloat = param.pFromFloat;
				pToFloat = param.pToFloat;
			}
			else if (param.pType == pTweenParams.ValueType.Int)
			{
				pFromInt = param.pFromInt;
				pToInt = param.pToInt;
			}
			else if (param.pType == pTweenParams.ValueType.Vect2)
			{
				pFromVect2 = param.pFromVect2;
				pToVect2 = param.pToVect2;
			}
			else if (param.pType == pTweenParams.ValueType.Vect3)
			{
				pFromVect3 = param.pFromVect3;
				pToVect3 = param.pToVect3;
			}
			else if (param.pType == pTweenParams.ValueType.Bspline3)
			{
	 			var points = param.pFromBspline3;
				int output_n = param.pToBspline3;
				// Sample count is the control point count times output_n. Example: 4 points with
				// output_n 10 give 40 samples.
				this.splineAccess = new BSplineAccess (BSplines.bspline3d (3, points, points.Count * output_n));
			}
			else if (param.pType == pTweenParams.ValueType.Color)
			{
				pFromColor = param.pFromColor;
				pToColor = param.pToColor;
			}
			else
			{
				throw new Exception("Invalid data type; has to be one of `int`, `float`, `Vector2`, `Vector3`, `Vector4`");
			}
			
			// Ease
			ease = pEasing.GetEasingMethod(param.pEase, param.pEaseInverse);
			
			// Initial Update
			updateTween(false);
		}
		catch
		{
			Destroy(this);
		}
	}
	
	// Core part of update, handles actual process of tweening the value
	void Update()
	{
		updateTween(true);
	}
	void updateTween(bool updateTime)
	{
		// Was time elapsed this update
		bool timeHasElapsed = false;
		
		// Update time
		if (updateTime) currentTime += Time.deltaTime;
		
		// Check end boundary
		if (currentTime >= endTime)
		{
			// Reset to max
			currentTime = endTime;
			
			// This time has elapsed (last time we execute)
			timeHasElapsed = true;
		}
		
		// Ease
		float zeroToOne = currentTime / endTime;
		
		// Execute value to the appropriate type
		if (valType == pTweenParams.ValueType.Int)
		{
			// Eased as a float, then rounded. Mathf.RoundToInt sends halves to the even neighbour.
			// Example: linear 0 to 5 at ratio 0.5 gives 2.5, which becomes 2.
			int val = Mathf.RoundToInt(ease.GetValue(pFromInt, pToInt, zeroToOne));
			if (updateMethod != null)
				this.SendMessage(updateMethod, val, SendMessageOptions.DontRequireReceiver);
		}
		else if (valType == pTweenParams.ValueType.Float)
		{
			float val = ease.GetValue(pFromFloat, pToFloat, zeroToOne);
			if (updateMethod != null)
				this.SendMessage(updateMethod, val, SendMessageOptions.DontRequireReceiver);
		}
		else if (valType == pTweenParams.ValueType.Vect2)
		{
			Vector2 val = new Vector2(
					ease.GetValue(pFromVect2.x, pToVect2.x, zeroToOne),
					ease.GetValue(pFromVect2.y, pToVect2.y, zeroToOne)
				);
			if (updateMethod != null)
				this.SendMessage(updateMethod, val, SendMessageOptions.DontRequireReceiver);
		}
		else if (valType == pTweenParams.ValueType.Vect3)
		{
			Vector3 val = new Vector3(
					ease.GetValue(pFromVect3.x, pToVect3.x, zeroToOne),
					ease.GetValue(pFromVect3.y, pToVect3.y, zeroToOne),
					ease.GetValue(pFromVect3.z, pToVect3.z, zeroToOne)
				);
			if (updateMethod != null)
				this.SendMessage(updateMethod, val, SendMessageOptions.DontRequireReceiver);
		}
		else if (valType == pTweenParams.ValueType.Bspline3) {
			
			float pos = ease.GetValue (0, 1, zeroToOne);
			Vector3 val = splineAccess.access (pos);
			if (updateMethod != null)
				this.SendMessage(updateMethod, val, SendMessageOptions.DontRequireReceiver);
		} else if (valType == pTweenParams.ValueType.Color)
		{
			// Color.Lerp clamps its factor to 0..1, so easings that overshoot cannot push the
			// colour past either end.
			Color val = Color.Lerp(pFromColor, pToColor, ease.GetValue(0, 1, zeroToOne));
			if (updateMethod != null)
				this.SendMessage(updateMethod, val, SendMessageOptions.DontRequireReceiver);
		}
		
		// Since last procedure of this
		if (timeHasElapsed)
		{
			if (completeMethod != null)
				this.SendMessage(completeMethod, null, SendMessageOptions.DontRequireReceiver);
			Destroy(this);
		}
	}
	
	#region STATIC EFFECT METHODS
	//////////////////////////////////
	// STATIC EFFECT METHODS
	//
	// Formats:
	//
	// Group: Local Position Change:
	// ptuLocalPosition(Vector3)
	// ptuLocalPositionY(float)
	//
	// Group: World Position Change:
	// ptuPosition(Vector3)
	//
	// Group: Local Rotation Change:
	// ptuLocalRotationZ(float)
	//
	// Group: Local Scale Change:
	// ptuLocalScale(float)
	// ptuLocalScaleX(float)
	// ptuLocalScaleY(float)
	// ptuLocalScale3(Vector3)
	//
	// Group: Local Overall Change:
	// ptuLocalPositionScale(Vector4)
	//
	// Group: Object Level:
	// ptcHide()
	// ptcStopAllHide()
	// ptcDestroy()
	// ptcOPReclaim()
	// ptcDestroyParent()
	//
	// Group: TextMesh/Label
	// ptuTextAlpha(float)
	// ptuTextMeshText(int)
	// ptuTextMeshTextNoFormat(int)
	//
	// Group: Particle:
	// ptuParticleSystemAlpha(float)
	//
	// Group: Sprite
	// ptuSpriteAlpha(float)
	// ptuSpriteColor(Color)
	// ptuClippedSpriteClipping(Vector2)
	// ptcSpriteHide()
	//
	// Group: Audio:
	// ptuAudioVolume(float)
	// ptcAudioPause()
	//
	// Group: Mesh:
	// ptuMeshColor(Color)
	//
	//////////////////////////////////
	
	void ptuLocalPosition(Vector3 pos)
	{
		transform.localPosition = pos;
	}
	void ptuLocalPositionY(float val)
	{
		Vector3 v = transform.localPosition;
		v.y = val;
		transform.localPosition = v;
	}
	void ptuPosition(Vector3 pos)
	{
		transform.position = pos;
	}
	void ptuLocalScale(float scale)
	{
		transform.localScale = new Vector3(scale, scale, scale);
	}
	void ptuLocalScaleX(float scale)
	{
		transform.localScale = new Vector3(scale, transform.localScale.y, transform.localScale.z);
	}
	void ptuLocalScaleY(float scale)
	{
		transform.localScale = new Vector3(transform.localScale.x, scale, transform.localScale.z);
	}
	void ptuLocalScale3(Vector3 scale)
	{
		transform.localScale = scale;
	}
	void ptuLocalPositionScale(Vector4 param)
	{
		transform.localPosition = new Vector3(param.x, param.y, param.z);
		// Packs position into x, y and z, and a uniform scale into w.
		transform.localScale = new Vector3(param.w, param.w, param.w);
	}
	void ptuLocalRotationZ(float val)
	{
		// Overwrites the whole rotation. Any x or y rotation is reset to 0.
		transform.localRotation = Quaternion.Euler(0, 0, val);
	}
	
    tk2dTextMesh		ptuTextAlphaMesh;
	void ptuTextAlpha(float val)
	{
		// The cache is shared by the three text methods. While no tk2dTextMesh is found, the
		// lookup repeats on every call.
		if (ptuTextAlphaMesh == null) ptuTextAlphaMesh = GetComponent<tk2dTextMesh>();
		
		if (ptuTextAlphaMesh != null)
		{
			Color c = ptuTextAlphaMesh.color;
			c.a = val;
			ptuTextAlphaMesh.color = c;
		}
	}
	
	void ptuTextMeshText(int val)
	{
		if (ptuTextAlphaMesh == null) ptuTextAlphaMesh = GetComponent<tk2dTextMesh>();
		
		if (ptuTextAlphaMesh != null)
		{
			ptuTextAlphaMesh.Text = Utils.FormatNumber(val);
		}
	}

	void ptuTextMeshTextNoFormat(int val)
	{
		if (ptuTextAlphaMesh == null) ptuTextAlphaMesh = GetComponent<tk2dTextMesh>();
		
		if (ptuTextAlphaMesh != null)
		{
			ptuTextAlphaMesh.Text = Sprintf.s("%d", val);
		}
	}
	
    ParticleSystem		ptuParticleSystemPS;
	void ptuParticleSystemAlpha(float val)
	{
		if (ptuParticleSystemPS == null) ptuParticleSystemPS = GetComponent<ParticleSystem>();
		
		if (ptuParticleSystemPS != null)
		{
			Color c = ptuParticleSystemPS.startColor;
			c.a = val;
			// startColor affects only particles emitted afterwards. Particles already alive keep
			// their alpha.
			ptuParticleSystemPS.startColor = c;
		}
	}
	
	
    tk2dBaseSprite		ptuSpriteAlphaSprite;
	void ptuSpriteAlpha(float val)
	{
		if (ptuSpriteAlphaSprite == null) ptuSpriteAlphaSprite = GetComponent<tk2dBaseSprite>();
		
		if (ptuSpriteAlphaSprite != null)
		{
			Color c = ptuSpriteAlphaSprite.color;
			c.a = val;
			ptuSpriteAlphaSprite.color = c;
		}
	}
	void ptuSpriteColor(Color val)
	{
		if (ptuSpriteAlphaSprite == null) ptuSpriteAlphaSprite = GetComponent<tk2dBaseSprite>();
		
		if (ptuSpriteAlphaSprite != null)
		{
			ptuSpriteAlphaSprite.color = val;
		}
	}
	
	void ptcSpriteHide()
	{
		if (ptuSpriteAlphaSprite == null) ptuSpriteAlphaSprite = GetComponent<tk2dBaseSprite>();
		
		if (ptuSpriteAlphaSprite != null)
		{
			ptuSpriteAlphaSprite.Enabled = false;
		}
	}
	
    tk2dClippedSprite	ptuClippedSprite;
	void ptuClippedSpriteClipping(Vector2 val)
	{
		if (ptuClippedSprite == null) ptuClippedSprite = GetComponent<tk2dClippedSprite>();
		
		if (ptuClippedSprite != null)
		{
			Rect r = ptuClippedSprite.ClipRect;
			r.width = val.x;
			r.height = val.y;
			ptuClippedSprite.ClipRect = r;
		}
	}
	
	AudioSource ptuAudioVolumeSource;
	void ptuAudioVolume(float param)
	{
		if (ptuAudioVolumeSource == null) ptuAudioVolumeSource = GetComponent<AudioSource>();
		
		if (ptuAudioVolumeSource != null)
		{
			ptuAudioVolumeSource.volume = param;
		}
	}
	void ptcAudioPause()
	{
		if (ptuAudioVolumeSource == null) ptuAudioVolumeSource = GetComponent<AudioSource>();
		
		if (ptuAudioVolumeSource != null)
		{
			ptuAudioVolumeSource.Pause();
		}
	}

    void ptuMeshColor(Color val) {
	  MeshFilter m = GetComponent<MeshFilter>();
	  // MeshFilter.mesh gives this object its own mesh copy, so meshes shared with other objects
	  // are left unchanged. A mesh without vertex colours yields an empty array, and nothing
	  // changes.
	  Color[] c = m.mesh.colors;
	  for (int i = 0; i < c.Length; i++) c[i] = val;
	  m.mesh.colors = c;
	}
	
	void ptcHide()
	{
		Utils.ObjectActive(gameObject, false);
	}
	void ptcStopAllHide()
	{
		// Removes every queue and tween on this object, including the tween sending this message,
		// before hiding it.
		pQueue.Stop(gameObject);
		pTween.Stop(gameObject);
		Utils.ObjectActive(gameObject, false);
	}
	void ptcDestroy()
	{
		Destroy(gameObject);
	}
	void ptcOPReclaim()
	{
		ObjectPool.Instance.Reclaim(gameObject);
	}
	void ptcDestroyParent()
	{
		// Does nothing on a root object.
		if (transform.parent != null)
		{
			Destroy(transform.parent.gameObject);
		}
	}
	
	#endregion
	
	
	#region Animation Tween
	public static void AnimateIntAsFloat(GameObject target, string method, int fromVal, int toVal, float time) {
		// Same BuildF call as AnimateFloat: linear easing and no complete method. The int bounds
		// are simply passed in place of floats.
		pTween.AddTween(target, pTweenParams.BuildF(fromVal, toVal, time, pEasing.EaseType.linear, method, null, false));
	}
	public static void AnimateFloat(GameObject target, string method, float fromVal, float toVal, float time) {
		pTween.AddTween(target, pTweenParams.BuildF(fromVal, toVal, time, pEasing.EaseType.linear, method, null, false));
	}
	#endregion
}
