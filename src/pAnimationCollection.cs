/*
 * Unity component that gives a GameObject one serializable animation collection definition.
 */
using UnityEngine;

[AddComponentMenu("pAnimation/pAnimationCollection")]
public class pAnimationCollection : MonoBehaviour
{
    public pAnimationCollectionDefinition data;
}
