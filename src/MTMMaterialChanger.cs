/*
 * Replaces textures on configured materials with ones from an asset bundle stored as a TextAsset
 * in Resources. Change builds the bundle from those bytes and sets each material's shader. It then
 * applies textures through updateMaterial and finally unloads the bundle, so updateMaterial works
 * only while Change has assetBundle loaded.
 */
using UnityEngine;


public class MTMMaterialChanger : MonoBehaviour {

	public MTMMaterialChangerMaterialInfo[] materials;
	public string bundleName;

	protected AssetBundle assetBundle;
	
	public void Change() {
		TextAsset textAsset = Resources.Load(bundleName) as TextAsset;
		Utils.DebugLog("Loading asssetbundle " + bundleName);
		assetBundle = AssetBundle.CreateFromMemoryImmediate(textAsset.bytes);
		Utils.DebugLog("Done loading asssetbundle %s", assetBundle == null ? "NULL" : bundleName);

		foreach (MTMMaterialChangerMaterialInfo material in materials) {
			material.originalMaterial.shader = material.shader;
			// The additional material gets its own shader but the same color and alpha texture
			// names as the original.
			updateMaterial (material.originalMaterial, material);


			if (material.additionalMaterial != null) {
				material.additionalMaterial.shader = material.additionalShader;
				updateMaterial (material.additionalMaterial, material);
			}
		}

		// Unload(false) releases the bundle but keeps the textures already loaded, which the
		// materials now reference.
		assetBundle.Unload (false);
		assetBundle = null;
	}

	protected void updateMaterial(Material mat, MTMMaterialChangerMaterialInfo info) {
		Texture2D texture = assetBundle.Load (info.colorTextureName) as Texture2D;
		Utils.DebugLog("Loading color %s from asset bundle: %s", info.colorTextureName, texture == null ? "NULL" : "found");
		Utils.DebugLog("Changing main texture to %s: %d x %d", info.colorTextureName, texture.width, texture.height);
		mat.SetTexture("_MainTex", texture);
		// The alpha texture is optional. A null or empty name leaves _AlphaTex as it was.
		if (info.alphaTextureName != null && info.alphaTextureName.Length > 0) {
			texture = assetBundle.Load (info.alphaTextureName) as Texture2D;
			Utils.DebugLog("Loading alpha %s from asset bundle: %s", info.alphaTextureName, texture == null ? "NULL" : "found");
			Utils.DebugLog("Changing alpha texture to %s: %d x %d", info.alphaTextureName, texture.width, texture.height);
			mat.SetTexture("_AlphaTex", texture);
		}
	}
}
