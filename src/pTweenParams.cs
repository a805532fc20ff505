/*
 * Holds the settings for one tween: a time, an easing type with an inversion flag, two strings
 * kept as pUpdate and pComplete, and a from/to pair for exactly one kind of value. Each static
 * builder creates an instance, fills only the pair for its kind, records that kind in pType, then
 * calls initParams for the shared settings. Pairs of the other kinds keep their defaults, so
 * readers should check pType before reading a pair.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class pTweenParams {
  /// <summary>
  /// Names which from/to pair of fields a given instance has filled.
  /// </summary>
  public enum ValueType {Int,Float,Vect2,Vect3,Bspline3,Color}

  //both
  public float pTime = 1f;
  public pEasing.EaseType pEase = pEasing.EaseType.linear;
  public bool pEaseInverse = false;
  public string pUpdate;
  /// <summary>
  /// Every builder stores null here when its pComplete argument is left out.
  /// </summary>
  public string pComplete;
  public ValueType pType;

  //int
  public int pFromInt;
  public int pToInt;

  //float
  public float pFromFloat;
  public float pToFloat;

  //Vector2
  public Vector2 pFromVect2;
  public Vector2 pToVect2;

  //Vector3
  public Vector3 pFromVect3;
  public Vector3 pToVect3;

  //Bspline3
  public List<Vector3> pFromBspline3;
  public int pToBspline3;

  //Color
  public Color pFromColor;
  public Color pToColor;

  #region static builders
  public static pTweenParams BuildI(int pFrom, int pTo, float pTime, pEasing.EaseType pEase, string pUpdate, string pComplete = null, bool pEaseInverse = false) {
    pTweenParams tmpPar = new pTweenParams();
    tmpPar.pFromInt = pFrom;
    tmpPar.pToInt = pTo;
    tmpPar.pType = ValueType.Int;
    tmpPar.initParams(pTime,pEase,pUpdate,pComplete,pEaseInverse);
    return tmpPar;
  }
  public static pTweenParams BuildF(float pFrom, float pTo, float pTime, pEasing.EaseType pEase, string pUpdate, string pComplete = null, bool pEaseInverse = false) {
    pTweenParams tmpPar = new pTweenParams();
    tmpPar.pFromFloat = pFrom;
    tmpPar.pToFloat = pTo;
    tmpPar.pType = ValueType.Float;
    tmpPar.initParams(pTime,pEase,pUpdate,pComplete,pEaseInverse);
    return tmpPar;
  }
  public static pTweenParams Build2(Vector2 pFrom, Vector2 pTo, float pTime, pEasing.EaseType pEase, string pUpdate, string pComplete = null, bool pEaseInverse = false) {
    pTweenParams tmpPar = new pTweenParams();
    tmpPar.pFromVect2 = pFrom;
    tmpPar.pToVect2 = pTo;
    tmpPar.pType = ValueType.Vect2;
    tmpPar.initParams(pTime,pEase,pUpdate,pComplete,pEaseInverse);
    return tmpPar;
  }
  public static pTweenParams Build3(Vector3 pFrom, Vector3 pTo, float pTime, pEasing.EaseType pEase, string pUpdate, string pComplete = null, bool pEaseInverse = false) {
    pTweenParams tmpPar = new pTweenParams();
    tmpPar.pFromVect3 = pFrom;
    tmpPar.pToVect3 = pTo;
    tmpPar.pType = ValueType.Vect3;
    tmpPar.initParams(pTime,pEase,pUpdate,pComplete,pEaseInverse);
    return tmpPar;
  }
  /// <summary>
  /// This is picked over the other builders by its List&lt;Vector3&gt; first argument, even though
  /// its name has no suffix.
  /// </summary>
  public static pTweenParams Build (List<Vector3> pFrom, int pTo, float pTime, pEasing.EaseType pEase, string pUpdate, string pComplete = null, bool pEaseInverse = false) {
    pTweenParams tmpPar = new pTweenParams();
    tmpPar.pFromBspline3 = pFrom;
    tmpPar.pToBspline3 = pTo;
    tmpPar.pType = ValueType.Bspline3;
    tmpPar.initParams(pTime,pEase,pUpdate,pComplete,pEaseInverse);
    return tmpPar;
  }
  public static pTweenParams BuildC (Color pFrom, Color pTo, float pTime, pEasing.EaseType pEase, string pUpdate, string pComplete = null, bool pEaseInverse = false) {
    pTweenParams tmpPar = new pTweenParams();
    tmpPar.pFromColor = pFrom;
    tmpPar.pToColor = pTo;
    tmpPar.pType = ValueType.Color;
    tmpPar.initParams(pTime,pEase,pUpdate,pComplete,pEaseInverse);
    return tmpPar;
  }
  #endregion

  /// <summary>
  /// Copies the shared settings onto the instance. It touches none of the per-kind fields, so
  /// calling it after those are set overwrites nothing.
  /// </summary>
  private void initParams (float pTime, pEasing.EaseType pEase, string pUpdate, string pComplete, bool pEaseInverse) {
    this.pTime = pTime;
    this.pEase = pEase;
    this.pEaseInverse = pEaseInverse;
    this.pUpdate = pUpdate;
    this.pComplete = pComplete;
  }
}
