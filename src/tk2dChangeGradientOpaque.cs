/*
 * Outside the Windows and macOS editors, switches this renderer's material to the opaque tk2d
 * vertex-colour gradient shader.
 */
using UnityEngine;

public class tk2dChangeGradientOpaque : MonoBehaviour {
    private void Start() {
        if (Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.OSXEditor) {
            GetComponent<MeshRenderer>().material.shader = Shader.Find("tk2d/BlendVertexColorGradientOpaque");
        }
    }
}
