/*
 * Outside the Windows and macOS editors, switches this renderer's material to Unity's
 * Unlit/Texture shader.
 */
using UnityEngine;

public class tk2dChangeOpaque : MonoBehaviour {
    private void Start() {
        if (Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.OSXEditor) {
            GetComponent<MeshRenderer>().material.shader = Shader.Find("Unlit/Texture");
        }
    }
}
