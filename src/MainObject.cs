/*
 * Represents one board piece and the Unity objects that draw it. Init builds a "BoardObject"
 * container holding the piece's inner sprite object, which comes from the pool or from Resources.
 * Effect, bonus and highlight objects are added later as children of that container, so Init must
 * run before InitEffect, UpdateBonus, InitSpawnHighlight or any positioning call. Each frame
 * UpdatePosition moves the stored scene position toward the target and writes it, plus
 * mainTileOffset, to the container. Animation calls are passed on to the MatchableScript and
 * GenericObjectScript components; a piece with neither component ignores them.
 */
using System.Collections.Generic;
using UnityEngine;

public class MainObject
{
    public static List<ObjectEffect> LineEffectHierarchy = new List<ObjectEffect> { ObjectEffect.LineLeft, ObjectEffect.LineTop };
	/// <summary>
	/// Per-axis distance below which move snaps straight to the target and reports that axis as
	/// stable.
	/// </summary>
	protected static float MIN_DIFF = 0.1f;
	/// <summary>
	/// coefX and coefY are the cosine and sine of 30 degrees, and their squares add up to 1.
	/// UpdatePosition scales speed by them, so X moves at about 0.866 of speed and Y at half of
	/// speed.
	/// </summary>
	private static float coefX = 0.8660254f;
	private static float coefY = 0.5f;

    public enum ObjectType
    {
        Empty,
        Single,
        Composite
    }

    public enum ObjectBonus
    {
        None,
        Plus
    }

    public enum ObjectEffect
    {
        None,
        LineTop,
        LineLeft,
        Bomb,
        Cross,
        Lightning,
        Clone,
        TripleLineTop,
        TripleLineLeft,
        Trident
    }

    /// <summary>
    /// New pieces default to Single. Init reads this value to choose how the sprite resource name
    /// is resolved.
    /// </summary>
    protected ObjectType type = ObjectType.Single;
    protected MobBase mob;
    protected int id;
    protected int param;

    protected int param2;
    protected int param3;
    protected bool isStatic = false;
    protected bool isSitDown = false;

    protected GameObject boardObj;
    protected GameObject obj;
    protected SelectedEffectScript selectedEffect;
    protected MainObjectScript script;

    protected float currentX;
    protected float currentY;
    protected float targetX;
    protected float targetY;
    /// <summary>
    /// True once both axes have reached the target. SetTargetPosition clears it, and the positioned
    /// Init overload sets it.
    /// </summary>
    protected bool isStable;
    protected bool isGeneratedItem;
    protected float speed;

    protected ObjectEffect effectType = ObjectEffect.None;
    protected GameObject effectObj;
    protected MainEffectScript effectScript;
    protected GenericObjectScript genericObjectScriptObj;
    protected MatchableScript matchableScriptObj;
    protected bool wasOnSeaweed = false;
	
	protected ObjectBonus bonusType = ObjectBonus.None;
	protected int bonusParam;
	protected GameObject bonusObj;
	protected MainBonusScript bonusScript;

    /// <summary>
    /// Starts empty. InitSingle replaces it with a one-tile list, and InitComposite stores the
    /// caller's list as given.
    /// </summary>
    protected List<MainTile> occupiedTiles = new List<MainTile>();
    protected MainTile baseTile = null;
    /// <summary>
    /// Added only to the transform position in setObjPosition. currentX and currentY keep the
    /// position without the offset.
    /// </summary>
    protected Vector2 mainTileOffset = Vector2.zero;

    protected float sitScale = 0.93f;
    /// <summary>
    /// Deselect brings BoardObj to minScale and Select to maxScale, either at once or over a 0.3
    /// second tween.
    /// </summary>
    protected float minScale = 1f;
    protected float maxScale = 1.05f;

    /// <summary>
    /// Only stores data; param3 stays 0 and no GameObject exists until Init is called.
    /// </summary>
    public MainObject(ObjectType type, int id, int param, int param2, bool isGeneratedItem)
    {
        this.type = type;
        this.id = id;
        this.param = param;
        this.param2 = param2;
        this.isGeneratedItem = isGeneratedItem;
    }

    /// <summary>
    /// Three score tiers. LineLeft, LineTop and Trident give 250; Bomb, Cross and Clone give 450;
    /// the triple lines and Lightning give 750. None gives 0. For example, Cross returns 450.
    /// </summary>
    public static int GetEffectScoreBonus(ObjectEffect effect)
    {
        if (effect == ObjectEffect.LineLeft || effect == ObjectEffect.LineTop || effect == ObjectEffect.Trident)
        {
            return 250;
        }
        if (effect == ObjectEffect.Bomb || effect == ObjectEffect.Cross || effect == ObjectEffect.Clone)
        {
            return 450;
        }
        if (effect == ObjectEffect.TripleLineTop || effect == ObjectEffect.TripleLineLeft || effect == ObjectEffect.Lightning)
        {
            return 750;
        }
        return 0;
    }

    public MobBase Mob
    {
        get
        {
            return mob;
        }
        set
        {
            mob = value;
        }
    }

	public ObjectType Type
	{
		get
		{
			return type; 
		}
		set
		{
			type = value;
		}
	}

    public int Id
    {
        get 
        {
            return id;
        }
        set
        {
            id = value;
        }
    }

    public int Param
	{
		get 
		{
			return param;
		}
		set
		{
			param = value;
		}
	}

    public int Param2
    {
        get
        {
            return param2;
        }
        set
        {
            param2 = value;
        }
    }

    public int Param3
    {
        get
        {
            return param3;
        }
        set
        {
            param3 = value;
        }
    }

    public bool IsStatic
    {
        get
        {
            return isStatic;
        }
        set
        {
            isStatic = value;
        }
    }

    public GameObject BoardObj
    {
        get
        {
            return boardObj;
        }
        private set
        {
            boardObj = value;
        }
    }

    /// <summary>
    /// Returns the inner sprite object that Init or InitNoBoard placed in obj, not the BoardObject
    /// container.
    /// </summary>
    public GameObject SpriteObj
    {
        get
        {
            return obj;
        }
        private set
        {
            obj = value;
        }
    }

    public MainObjectScript Script
    {
        get
        {
            return script;
        }
        set
        {
            script = value;
        }
    }

    public float SceneX
    {
        get
        {
            return currentX;
        }
        // Only stores the value; the transform moves on the next UpdatePosition or setObjPosition
        // call.
        set
        {
            currentX = value;
        }
    }

    public float SceneY
    {
        get
        {
            return currentY;
        }
        set
        {
            currentY = value;
        }
    }

    public float TargetX
    {
        get
        {
            return targetX;
        }
        // Unlike SetTargetPosition, this setter leaves isStable alone, so a stable piece does not
        // move toward the new target.
        set
        {
            targetX = value;
        }
    }

    public float TargetY
    {
        get
        {
            return targetY;
        }
        set
        {
            targetY = value;
        }
    }

    public bool IsStable
    {
        get
        {
            return isStable;
        }
        set
        {
            isStable = value;
        }
    }

    public bool IsGeneratedItem
    {
        get
        {
            return isGeneratedItem;
        }
        set
        {
            isGeneratedItem = value;
        }
    }

    public ObjectEffect EffectType
    {
        get
        {
            return effectType;
        }
        set
        {
            effectType = value;
        }
    }

    public MatchableScript MatchableScriptObj
    {
        get
        {
            return matchableScriptObj;
        }
        set
        {
            matchableScriptObj = value;
        }
    }

    public GenericObjectScript GenericScriptObj
    {
        get
        {
            return genericObjectScriptObj;
        }
        set
        {
            genericObjectScriptObj = value;
        }
    }

    public bool WasOnSeaweed
    {
        get
        {
            return wasOnSeaweed;
        }
        set
        {
            wasOnSeaweed = value;
        }
    }

    public ObjectBonus BonusType
    {
        get
        {
            return bonusType;
        }
        set
        {
            bonusType = value;
        }
    }
    
    public int BonusParam
    {
        get
        {
            return bonusParam;
        }
        set
        {
            bonusParam = value;
        }
    }

    public List<MainTile> OccupiedTiles
    {
        get
        {
            return occupiedTiles;
        }
        set
        {
            occupiedTiles = value;
        }
    }

    /// <summary>
    /// Compares coordinates rather than tile references, with a linear scan. An empty list gives
    /// false.
    /// </summary>
    public bool ContainsTile(int x, int y)
    {
        foreach (MainTile t in OccupiedTiles)
        {
            if (t.X == x && t.Y == y)
            {
                return true;
            }
        }
        return false;
    }

    public MainTile BaseTile
    {
        get
        {
            return baseTile;
        }
        set
        {
            baseTile = value;
        }
    }

    public Vector2 MainTileOffset
    {
        get
        {
            return mainTileOffset;
        }
        set
        {
            mainTileOffset = value;
        }
    }

    /// <summary>
    /// Matchable, ink matchable and seaweed pieces sit at z 0 and every other piece at z -500.
    /// </summary>
    private float getObjectZ()
    {
        if (id == Constants.MAIN_TILE_OBJECT_MATCHABLE || id == Constants.MAIN_TILE_OBJECT_MATCHABLE_INK ||
            id == Constants.BACKGROUND_TILE_OBJECT_SEAWEED)
        {
            return 0;
        }
        return -500f;
    }

    /// <summary>
    /// The position-less overload. The transform keeps the local position (0, 0, getObjectZ())
    /// until setObjPosition is called.
    /// </summary>
    public void Init(GameObject par, GameObject innerObj = null)
    {
        string path = null;
        // Empty pieces get no path, so their inner object must come from innerObj.
        if (type == ObjectType.Empty)
        {
            
        }
        else if (type == ObjectType.Composite)
        {
            path = GetObjectNameById(id, param);
        }
        else
        {
            path = GetObjectNameById(id, param);
            // Unknown ids resolve to "Simple". A Single piece loads the "Composite" resource
            // instead, while a Composite piece keeps "Simple".
            if (path.Equals("Simple"))
            {
                path = "Composite";
            }
        }
        
        boardObj = Object.Instantiate(Resources.Load("BoardObject")) as GameObject;

        boardObj.transform.parent = par.transform;
        // The z value comes from the piece id alone; an effect later overrides it through
        // updateEffectZ.
        boardObj.transform.localPosition = new Vector3(0, 0, getObjectZ());
        boardObj.transform.localScale = Vector3.one;

        // A supplied inner object takes priority over the path, even when a path was resolved.
        if (innerObj != null)
        {
            obj = innerObj;
        }
        else
        {
            if (path != null)
            {
                if (id == Constants.MAIN_TILE_OBJECT_MATCHABLE ||
                    id == Constants.MAIN_TILE_OBJECT_MATCHABLE_INK ||
                    id == Constants.MAIN_TILE_OBJECT_CORAL ||
                    id == Constants.MAIN_TILE_OBJECT_TURTLE ||
                    id == Constants.MAIN_TILE_OBJECT_ANEMONE ||
                    id == Constants.MAIN_TILE_OBJECT_SHEEP ||
                    id == Constants.MAIN_TILE_OBJECT_PIG ||
                    id == Constants.MAIN_TILE_OBJECT_SHARK ||
                    id == Constants.MAIN_TILE_OBJECT_JOKER_FISH)
                {
                    // These ids take their sprite from ObjectPool; every other id is instantiated
                    // fresh from Resources.
                    obj = ObjectPool.Instance.GetObject(path);
                }
                else
                {
                    obj = Object.Instantiate(Resources.Load(path)) as GameObject;
                }
            }
        }
        
        if (obj != null)
        {
            obj.transform.parent = boardObj.transform;
            obj.transform.localPosition = Vector3.zero;

            script = obj.GetComponent<MainObjectScript>();
            // Links the script back to this piece so that tween callbacks on the script can move
            // or animate it.
            script.Init(this);
        }

        // obj is dereferenced from here on, so Init needs either a resolved path or innerObj.
        matchableScriptObj = obj.GetComponent<MatchableScript>();
        genericObjectScriptObj = obj.GetComponent<GenericObjectScript>();

        // Ink pieces start oiled; every other piece is explicitly unfrozen.
        if (id == Constants.MAIN_TILE_OBJECT_MATCHABLE_INK)
        {
            AddOil();
        }
        else
        {
            Unfreeze();
        }

        // Applied without animation, so the piece starts in the deselected state at minScale.
        Deselect(false);
    }

    /// <summary>
    /// Attaches an existing sprite without creating a BoardObject. boardObj stays null, so Deselect
    /// skips its scale step, and the calls that parent or move through boardObj need the full Init.
    /// </summary>
    public void InitNoBoard(GameObject innerObj)
    {
        obj = innerObj;

        matchableScriptObj = obj.GetComponent<MatchableScript>();
        genericObjectScriptObj = obj.GetComponent<GenericObjectScript>();

        Deselect(false);
    }

    /// <summary>
    /// After placing the piece, sets it stable so UpdatePosition leaves it still until
    /// SetTargetPosition is called.
    /// </summary>
    public void Init(GameObject par, float x, float y, GameObject existingObject = null)
    {
        Init(par, existingObject);
        setObjPosition(x, y);
        isStable = true;
    }

    public void SwitchStateMatchable(MatchableScript.AnimState state, bool force = false)
    {
        if (matchableScriptObj != null)
        {
            matchableScriptObj.InitState(state, force);
        }
    }

    public void SwitchStateGeneric(GenericObjectScript.AnimState state, bool force = false)
    {
        if (genericObjectScriptObj != null)
        {
            genericObjectScriptObj.InitState(state, force);
        }
    }

    public void Hit()
    {
        if (genericObjectScriptObj != null)
        {
            genericObjectScriptObj.Hit();
        }
    }

    /// <summary>
    /// The scale tween starts from the current X scale, so a repeated Select grows from wherever
    /// the last tween left off. With animate false, the scale jumps to maxScale.
    /// </summary>
    public void Select(bool animate = true)
    {
        if (matchableScriptObj != null)
        {
            matchableScriptObj.Select();
        }
        if (genericObjectScriptObj != null)
        {
            genericObjectScriptObj.Select();
        }

        if (BoardObj != null)
        {
            if (animate)
            {
                pTween.AddTween(BoardObj, pTweenParams.BuildF(BoardObj.transform.localScale.x, maxScale, 0.3f, pEasing.EaseType.easeOutBounce5, "ptuLocalScale"));
            }
            else
            {
                BoardObj.transform.localScale = new Vector3(maxScale, maxScale, maxScale);
            }
        }
    }

    public void Deselect(bool animate = true)
    {
        if (matchableScriptObj != null)
        {
            matchableScriptObj.Deselect();
        }
        if (genericObjectScriptObj != null)
        {
            genericObjectScriptObj.Deselect();
        }

        if (BoardObj != null)
        {
            if (animate)
            {
                pTween.AddTween(BoardObj, pTweenParams.BuildF(BoardObj.transform.localScale.x, minScale, 0.3f, pEasing.EaseType.easeOutBounce5, "ptuLocalScale"));
            }
            else
            {
                BoardObj.transform.localScale = new Vector3(minScale, minScale, minScale);
            }
        }
    }

    /// <summary>
    /// Drop and the similar calls below pass the request on to whichever animation components exist
    /// and skip a missing one.
    /// </summary>
    public void Drop()
    {
        if (matchableScriptObj != null)
        {
            matchableScriptObj.Drop();
        }
        if (genericObjectScriptObj != null)
        {
            genericObjectScriptObj.Drop();
        }
    }

    public void CustomAnimation(string name, bool defaultAfter = false)
    {
        if (genericObjectScriptObj != null)
        {
            genericObjectScriptObj.CustomAnimation(name, defaultAfter);
        }
    }

    public void SetPrefix(string prefix)
    {
        if (genericObjectScriptObj != null)
        {
            genericObjectScriptObj.SetPrefix(prefix);
        }
    }

    public void CustomEnd()
    {
        if (genericObjectScriptObj != null)
        {
            genericObjectScriptObj.CustomEnd();
        }
    }

    public void Capture()
    {
        if (matchableScriptObj != null)
        {
            matchableScriptObj.Capture();
        }
    }

    public void AnimStatic()
    {
        if (matchableScriptObj != null)
        {
            matchableScriptObj.Static();
        }
        if (genericObjectScriptObj != null)
        {
            genericObjectScriptObj.Static();
        }
    }

    public void SetAlpha(float val)
    {
        if (matchableScriptObj != null)
        {
            matchableScriptObj.SetAlpha(val);
        }
        if (genericObjectScriptObj != null)
        {
            genericObjectScriptObj.SetAlpha(val);
        }
    }

    /// <summary>
    /// Freeze, Unfreeze and the oil calls affect only pieces that have a MatchableScript.
    /// </summary>
    public void Freeze()
    {
        if (matchableScriptObj != null)
        {
            matchableScriptObj.Freeze();
        }
    }

    public void Unfreeze()
    {
        if (matchableScriptObj != null)
        {
            matchableScriptObj.Unfreeze();
        }
    }

    public void AddOil()
    {
        if (matchableScriptObj != null)
        {
            matchableScriptObj.AddOil();
        }
    }

    public void ClearOil()
    {
        if(matchableScriptObj != null)
        {
            matchableScriptObj.ClearOil();
        }
    }

    public void PlayTouchSound()
    {
        if (mob != null)
        {
            mob.PlayTouchSound();
        }
    }

    /// <summary>
    /// Destroys the container and its children, then runs Init again at the stored position. The
    /// sprite is rebuilt from the current id and param. Effect and bonus objects go with the old
    /// container, while effectType and bonusType keep their values.
    /// </summary>
    public void UpdateObject()
    {
        if (obj != null)
        {
            GameObject par = boardObj.transform.parent.gameObject;
            Object.Destroy(boardObj.gameObject);
            Init(par, currentX, currentY);
        }
    }

    /// <summary>
    /// mainTileOffset is not reset here, so a single piece keeps whatever offset it already had.
    /// </summary>
    public void InitSingle(MainTile tile)
    {
        baseTile = tile;
        occupiedTiles = new List<MainTile> { tile };
    }

    /// <summary>
    /// Stores the caller's list by reference, so later changes to that list show through
    /// OccupiedTiles.
    /// </summary>
    public void InitComposite(List<MainTile> occupiedTiles, MainTile baseTile, Vector2 mainTileOffset)
    {
        this.occupiedTiles = occupiedTiles;
        this.baseTile = baseTile;
        this.mainTileOffset = mainTileOffset;
    }

    public void InitSpawnHighlight()
    {
        Utils.DebugLog("InitSpawnHighlight");

        // This local obj shadows the field, so the piece's sprite reference is unchanged.
        GameObject obj = Object.Instantiate(Resources.Load("SpawnHighlight")) as GameObject;
        obj.transform.parent = boardObj.transform;
        // The highlight sits at z -900 inside the container and is removed after 4 seconds. The
        // timer is bound to boardObj and plays the sound half a second in.
        obj.transform.localPosition = new Vector3(0, 0, -900f);
        obj.transform.localScale = Vector3.one;

        DelayedDestroyScript.AddDestroy(obj, 4f);

        ThreadsafeTimer.Add(boardObj).Later(0.5f, delegate(object o) 
        {
            AudioMgr.Instance.PlaySound("generic_match2", 1, 0f);
        });
    }

    /// <summary>
    /// Requires boardObj. The effect becomes a child at local z 100, gets the inner sprite as
    /// effectCont, appears, and then moves the whole piece to z -1000.
    /// </summary>
    public void InitEffect(ObjectEffect effect)
    {
        effectType = effect;
        effectObj = Object.Instantiate(Resources.Load(MainEffectScript.GetEffectName(effect))) as GameObject;
        effectObj.transform.parent = boardObj.transform;
        effectObj.transform.localPosition = new Vector3(0, 0, 100f);
        effectObj.transform.localScale = Vector3.one;

        effectScript = effectObj.GetComponent<MainEffectScript>();
        effectScript.effectCont = this.obj;

        effectScript.Init(effect);
        effectScript.Appear();

        updateEffectZ(true);
    }

    /// <summary>
    /// With an effect, the container goes to -1000. Without one, it returns to getObjectZ: for
    /// example 0 for a matchable and -500 for a shark.
    /// </summary>
    private void updateEffectZ(bool hasEffect)
    {
        Vector3 v = boardObj.transform.localPosition;
        v.z = hasEffect ? -1000f : getObjectZ();
        boardObj.transform.localPosition = v;
    }

    /// <summary>
    /// Removes the effect visual but leaves effectObj set and boardObj at its raised z. A later
    /// ReturnEffect still finds effectObj, and HideEffect restores the z.
    /// </summary>
    public void ClearEffect()
    {
        effectType = ObjectEffect.None;
        if (effectScript != null)
        {
            effectScript.Remove();
        }
        effectScript = null;
    }

    public MainEffectScript GetEffect()
    {
        return effectScript;
    }

    /// <summary>
    /// Parks the effect far off at local (10000, 10000) instead of destroying it, and puts the
    /// piece back at its normal z.
    /// </summary>
    public void HideEffect()
    {
        if (effectObj != null)
        {
            effectObj.transform.parent = boardObj.transform;
            effectObj.transform.localPosition = new Vector3(10000, 10000, 100f);
            effectObj.transform.localScale = Vector3.one;
        }
        updateEffectZ(false);
    }

    /// <summary>
    /// The inverse of HideEffect. If no effect object exists, it only restores the normal z.
    /// </summary>
    public void ReturnEffect()
    {
        if (effectObj != null)
        {
            effectObj.transform.parent = boardObj.transform;
            effectObj.transform.localPosition = new Vector3(0, 0, 100f);
            effectObj.transform.localScale = Vector3.one;
            updateEffectZ(true);
        }
        else
        {
            updateEffectZ(false);
        }
    }

    /// <summary>
    /// Takes over the caller's object as a child at z 100 and raises the piece to z -1000 until
    /// HideEffect or ReturnEffect resets it.
    /// </summary>
    public void AddTemporaryEffect(GameObject obj)
    {
        obj.transform.parent = boardObj.transform;
        obj.transform.localPosition = new Vector3(0, 0, 100f);
        updateEffectZ(true);
    }

	/// <summary>
	/// Passing update as false only stores the values; the visual changes on a later UpdateBonus
	/// call.
	/// </summary>
	public void InitBonus(ObjectBonus bonus, int param, bool update = true)
	{
		bonusType = bonus;
		bonusParam = param;

		if(update) {
			UpdateBonus();
		}
	}

	/// <summary>
	/// Only a Plus bonus with a positive parameter is shown. The first call creates the "Bonus"
	/// object at z -100 and lets it appear; later calls re-init it and shake it. Any other
	/// combination, such as Plus with 0, clears the bonus entirely.
	/// </summary>
	public void UpdateBonus()
	{
		if(bonusType == ObjectBonus.Plus && bonusParam > 0)
		{
			// Uses Unity's object truth test, so a destroyed bonus script counts as absent and a
			// new one is created.
			if(!bonusScript)
			{
                bonusObj = Object.Instantiate(Resources.Load("Bonus")) as GameObject;
			    bonusObj.transform.parent = boardObj.transform;
			    bonusObj.transform.localPosition = new Vector3(0, 0, -100f);

				bonusScript = bonusObj.GetComponent<MainBonusScript>();
				bonusScript.Init(bonusType, bonusParam);

                bonusScript.Appear();
			}
			else
			{
				bonusScript.Init(bonusType, bonusParam);
                bonusScript.Shake();
			}
		}
		else
		{
			ClearBonus();
		}
	}

	/// <summary>
	/// Resets the type to None and the parameter to 0, then removes the visual if one exists.
	/// </summary>
	public void ClearBonus()
	{
		bonusType = ObjectBonus.None;
		bonusParam = 0;
		if(bonusScript)
		{
			bonusScript.Remove();
		}
		bonusScript = null;
	}

	/// <summary>
	/// A mob with its own destroy animation runs it after the delay through a timer tied to
	/// boardObj. Otherwise the sprite script's countdown is used. If neither exists, nothing is
	/// scheduled.
	/// </summary>
	public void ScheduleDestroy(float delay = 0f)
	{
		if(mob != null && mob.HasDestroyAnimation())
		{			
			Utils.DebugLog("Scheduling destroy");
            
			ThreadsafeTimer.Add(boardObj).Later(delay, delegate(object a) 
            {
                mob.DestroyAnimation(false);
            });
		}
		else if(script != null)
		{
			script.ScheduleDestroy(delay);
		}
	}

    /// <summary>
    /// Destroys only the inner sprite object at once; the BoardObject container stays.
    /// </summary>
    public void Destroy()
    {
        if (script != null)
        {
            script.Destroy();
        }
    }

	public void ScaleObject(float val)
	{
		if(script != null)
		{
			script.Scale(val);
		}
	}

	/// <summary>
	/// Grows the container's scale from 0 to 1 over 0.3 seconds.
	/// </summary>
	public void FadeIn()
    {
        if (boardObj != null)
        {
            pTween.AddTween(boardObj, pTweenParams.BuildF(0f, 1f, 0.3f, pEasing.EaseType.easeOutSine, "ptuLocalScale"));
        }
    }

    /// <summary>
    /// Shrinks the container over 0.3 seconds and schedules the destroy with the same delay, so
    /// removal begins as the shrink ends.
    /// </summary>
    public void FadeOut()
    {
        float t = 0.3f;
        if (boardObj != null)
        {
            pTween.AddTween(boardObj, pTweenParams.BuildF(1f, 0f, t, pEasing.EaseType.easeInSine, "ptuLocalScale"));
        }

        ScheduleDestroy(t);
    }

    /// <summary>
    /// For example, x 2 with offset (0.6, 0) puts the transform at x 2.6 while currentX stays 2.
    /// The existing z is kept.
    /// </summary>
    protected void setObjPosition(float x, float y)
    {
        boardObj.transform.localPosition = new Vector3(x + mainTileOffset.x, y + mainTileOffset.y, boardObj.transform.localPosition.z);
        currentX = x;
        currentY = y;
    }

    public void InitSpeed()
    {
        speed = 0f;
    }

    public void SetTargetPosition(float x, float y)
    {
        targetX = x;
        targetY = y;
        isStable = false;
    }

    public void SetCurrentPosition(float x, float y)
    {
        setObjPosition(x, y);
    }

    /// <summary>
    /// Sets z after positioning, overriding any z that getObjectZ or updateEffectZ gave the piece.
    /// </summary>
    public void SetCurrentPosition(float x, float y, float z)
    {
        setObjPosition(x, y);
        boardObj.transform.localPosition = new Vector3(boardObj.transform.localPosition.x, boardObj.transform.localPosition.y, z);
    }

	/// <summary>
	/// Call once per frame. Speed is set straight to maxSpeed while moving. With maxSpeed 10 and a
	/// frame of 0.02 seconds, X steps about 0.173 and Y steps 0.1. The transform is rewritten even
	/// when the piece is stable, and without a sprite the method only returns the flag.
	/// </summary>
	public bool UpdatePosition(float acceleration, float maxSpeed)
	{
		if(obj != null)
		{
			if(!isStable)
			{
            	speed = maxSpeed;
				bool stablex, stabley;
				currentX = move(out stablex, currentX, targetX, speed*coefX, MIN_DIFF);
				currentY = move(out stabley, currentY, targetY, speed*coefY, MIN_DIFF); 

				isStable = stablex && stabley;
			}
            setObjPosition(currentX, currentY);
		}
        return isStable;
	}
	
	/// <summary>
	/// Snaps to the target when closer than minDiff; otherwise it steps toward it, clamped so it
	/// never overshoots. From 0 toward 0.15 with a step of 0.2, it returns 0.15 but still reports
	/// unstable. Stability is reported on the next call, when the difference is 0.
	/// </summary>
	private float move(out bool isStable, float source, float target, float speed, float minDiff)
	{
		float diff = target - source;
		float absDiff = Mathf.Abs(diff);
		
		if(absDiff < minDiff)
		{
			isStable = true;
			return target;
		}
		
		float dist = speed*Time.deltaTime;
		if(dist > absDiff)
		{
			dist = absDiff;
		}
		isStable = false;
		return source + (diff > 0 ? 1 : -1) * dist; 
	}

    /// <summary>
    /// Gives fixed per-id offsets for bosses, the shark and the bubble, and zero for every other
    /// id.
    /// </summary>
    public static Vector2 GetOffsetFromTileObjectId(int id)
    {
        if (id == Constants.MAIN_TILE_OBJECT_BUBBLE)
        {
            return new Vector2(0.6f, 0f);
        }

        if (id == Constants.MAIN_TILE_OBJECT_SHARK)
        {
            return new Vector2(0f, -0.45f);
        }
        if (id == Constants.MAIN_TILE_OBJECT_BOSS_S1)
        {
            return new Vector2(-0.4f, -1.3f);
        }
        if (id == Constants.MAIN_TILE_OBJECT_BOSS_S2)
        {
            return new Vector2(0f, -0.3f);
        }

        if (id == Constants.MAIN_TILE_OBJECT_BOSS_S3)
        {
            return new Vector2(-0.45f, -1.2f);
        }
        if (id == Constants.MAIN_TILE_OBJECT_BOSS_S4)
        {
            return new Vector2(0f, 0.07f);
        }
        if (id == Constants.MAIN_TILE_OBJECT_BOSS_S5)
        {
            return new Vector2(-0.55f, -1.1f);
        }
        if (id == Constants.MAIN_TILE_OBJECT_BOSS_S6)
        {
            return new Vector2(0f, -0.1f);
        }
        if (id == Constants.MAIN_TILE_OBJECT_BOSS_S7)
        {
            return new Vector2(-0.6f, -1.3f);
        }
        if (id == Constants.MAIN_TILE_OBJECT_BOSS_S8)
        {
            return new Vector2(0f, -0.1f);
        }
        return Vector2.zero;
    }

    public static string GetObjectNameById(int id, int param)
    {
        if (id == Constants.MAIN_TILE_OBJECT_MATCHABLE || id == Constants.MAIN_TILE_OBJECT_MATCHABLE_INK)
        {
            // The param picks the variant; for example, param 3 gives "Matchable3".
            return "Matchable" + param;
        }
        if (id == Constants.MAIN_TILE_OBJECT_JOKER_FISH)
        {
            return "JokerFish";
        }
        if(id == Constants.MAIN_TILE_OBJECT_CHAMELEON_FISH)
        {
            return "MobBlank";
        }
        if (id == Constants.MAIN_TILE_OBJECT_CAPTURED_MATCHABLE_MOBILE)
        {
            return "CapturedMatchableMobile";
        }
        if (id == Constants.MAIN_TILE_OBJECT_CAPTURED_MATCHABLE_STATIC)
        {
            return "CapturedMatchableStatic";
        }
        if (id == Constants.MAIN_TILE_OBJECT_CAGE)
        {
            return "Cage";
        }
        if (id == Constants.MAIN_TILE_OBJECT_CORAL)
        {
            return "Coral";
        }
        if (id == Constants.MAIN_TILE_OBJECT_PADLOCK)
        {
            return "Padlock";
        }
        if (id == Constants.MAIN_TILE_OBJECT_FISHBOWL)
        {
            return "Fishbowl";
        }
        if (id == Constants.FOREGROUND_TILE_OBJECT_ICE)
        {
            return "Ice";
        }
        if (id == Constants.MAIN_TILE_OBJECT_KEY)
        {
            return "Key";
        }

        if (id == Constants.MAIN_TILE_OBJECT_SHARK)
        {
            return "Shark";
        }
        if (id == Constants.MAIN_TILE_OBJECT_ANEMONE)
        {
            return "Anemone";
        }
        
        if (id == Constants.MAIN_TILE_OBJECT_BUBBLE)
        {
            return "Bubble";
        }
        if (id == Constants.MAIN_TILE_OBJECT_PIRANHA)
        {
            return "Piranha";
        }
        if (id == Constants.MAIN_TILE_OBJECT_BOSS_S1)
        {
            return "BossS1";
        }
        if (id == Constants.MAIN_TILE_OBJECT_BOSS_S2)
        {
            return "BossS2";
        }
        if (id == Constants.MAIN_TILE_OBJECT_BOSS_S3)
        {
            return "BossS3";
        }
        if (id == Constants.MAIN_TILE_OBJECT_BOSS_S4)
        {
            return "BossS4";
        }
        if (id == Constants.MAIN_TILE_OBJECT_BOSS_S5)
        {
            return "BossS5";
        }
        if (id == Constants.MAIN_TILE_OBJECT_BOSS_S6)
        {
            return "BossS6";
        }
        if (id == Constants.MAIN_TILE_OBJECT_BOSS_S7)
        {
            return "BossS7";
        }
        if (id == Constants.MAIN_TILE_OBJECT_BOSS_S8)
        {
            return "BossS8";
        }

        if (id == Constants.MAIN_TILE_OBJECT_BARRELS)
        {
            return "Barrel";
        }
        if (id == Constants.MAIN_TILE_OBJECT_SHEEP)
        {
            return "Sheep";
        }
        if(id == Constants.MAIN_TILE_OBJECT_PIG)
        {
            return "Pig";
        }
        if (id == Constants.MAIN_TILE_OBJECT_OYSTER)
        {
            return "Oyster";
        }
        if (id == Constants.MAIN_TILE_OBJECT_CHEST)
        {
            return "Chest";
        }
        if (id == Constants.MAIN_TILE_OBJECT_PEARL_SMALL)
        {
            return "PearlSmall";
        }
        if (id == Constants.MAIN_TILE_OBJECT_PEARL_BIG)
        {
            return "PearlBig";
        }
        if (id == Constants.MAIN_TILE_OBJECT_TURTLE)
        {
            return "Turtle";
        }
        if (id == Constants.BACKGROUND_TILE_OBJECT_SEAWEED)
        {
            return "SeaweedBg";
        }
        
        // The fallback for unlisted ids; Init maps it to "Composite" for Single pieces.
        return "Simple";
    }
}
