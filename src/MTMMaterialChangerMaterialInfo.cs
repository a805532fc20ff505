/*
 * Serializable record pairing an original and an additional material with their shaders and named
 * color and alpha textures.
 */
using UnityEngine;

[System.Serializable]
public class MTMMaterialChangerMaterialInfo {
  public Material originalMaterial;
  public Material additionalMaterial;
  public Shader shader;
  public Shader additionalShader;
  public Texture2D colorTexture;
  public Texture2D alphaTexture;
  public string colorTextureName;
  public string alphaTextureName;
}
