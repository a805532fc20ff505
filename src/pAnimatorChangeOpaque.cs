/*
 * Swaps this renderer's material for the opaque version pAnimatorCache gives for its shared
 * material.
 */
using UnityEngine;

public class pAnimatorChangeOpaque : MonoBehaviour {
    private void Start() {
        GetComponent<MeshRenderer>().material = pAnimatorCache.Instance.GetOpaqueMaterial(GetComponent<MeshRenderer>().sharedMaterial);
    }
}
