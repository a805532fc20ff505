// Stand-in for the Unity engine: renderers, meshes, materials, textures, camera, particles, audio and
// colliders. Nothing is drawn; they hold their data (a played clip is printed as "sound: NAME").
using System;

namespace UnityEngine
{
	public abstract class Renderer : Component
	{
		bool en = true;
		Material mat;
		public bool enabled { get { return en; } set { en = value; } }
		public Material sharedMaterial { get { return mat; } set { mat = value; } }
		/// <summary>
		/// In this stub, material returns the same instance as sharedMaterial, so changing it
		/// changes every user. Unity copies the shared material on first access.
		/// </summary>
		public Material material { get { return mat ?? (mat = new Material((Shader)null)); } set { mat = value; } }
		/// <summary>
		/// Here this is true whenever the object is active in the hierarchy. In Unity it depends on
		/// whether a camera renders the object.
		/// </summary>
		public bool isVisible { get { return go.Live; } }
	}
	public class MeshRenderer : Renderer { }

	public class MeshFilter : Component
	{
		Mesh m;
		public Mesh mesh { get { return m ?? (m = new Mesh()); } set { m = value; } }
	}

	public sealed class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public int[] triangles { get; set; } = new int[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public Color32[] colors32 { get; set; } = new Color32[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector4[] tangents { get; set; } = new Vector4[0];
		public Bounds bounds { get; set; }
		public void Clear()
		{
			vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; colors = new Color[0];
			colors32 = new Color32[0]; normals = new Vector3[0]; tangents = new Vector4[0];
		}
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			Vector3 min = vertices[0], max = vertices[0];
			foreach (Vector3 v in vertices)
			{
				min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
				max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
			}
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}
	}

	public class Material : Object
	{
		public Material(Shader shader) { this.shader = shader; }
		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }
		public Color color { get; set; } = new Color(1, 1, 1, 1);
		public void SetTexture(string propertyName, Texture texture) { if (propertyName == "_MainTex") mainTexture = texture; }
	}

	public sealed class Shader : Object
	{
		/// <summary>
		/// In this stub any name gives a new shader. Unity returns null for a shader it cannot
		/// find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public abstract class Texture : Object
	{
		public int width { get; internal set; } = 1;
		public int height { get; internal set; } = 1;
	}
	public sealed class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public sealed class TextAsset : Object
	{
		internal byte[] data = new byte[0];
		public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
		public byte[] bytes { get { return data; } }
	}

	// Holds nothing: Load gives a blank texture of that name.
	public sealed class AssetBundle : Object
	{
		public static AssetBundle CreateFromMemoryImmediate(byte[] binary) { return new AssetBundle(); }
		public Object Load(string name) { return new Texture2D(1, 1) { name = name }; }
		public void Unload(bool unloadAllLoadedObjects) { }
	}

	public sealed class AudioClip : Object { }

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1;
		public bool loop { get; set; }
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = clip != null; if (clip != null) Console.WriteLine("sound: " + clip.name); }
		public void PlayOneShot(AudioClip clip, float volumeScale) { if (clip != null) Console.WriteLine("sound: " + clip.name); }
		public void Stop() { isPlaying = false; }
		public void Pause() { isPlaying = false; }
	}

	public sealed class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public bool enableEmission { get; set; } = true;
		public float emissionRate { get; set; } = 10;
		public Color startColor { get; set; } = new Color(1, 1, 1, 1);
		public float startLifetime { get; set; } = 5;
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void Pause() { isPlaying = false; }
		public void Clear() { }
		public void Simulate(float t) { }
	}

	public abstract class Collider : Component
	{
		bool en = true;
		public bool enabled { get { return en; } set { en = value; } }
	}
	public sealed class BoxCollider : Collider
	{
		public Vector3 size { get; set; } = Vector3.one;
		public Vector3 center { get; set; }
	}
	public sealed class BoxCollider2D : Behaviour
	{
		public Vector2 size { get; set; } = new Vector2(1, 1);
		public Vector2 center { get; set; }
	}

	// Orthographic, looking along +z; the screen is Screen.width x Screen.height pixels.
	public sealed class Camera : Behaviour
	{
		public float orthographicSize = 5;
		public float nearClipPlane = 0.3f;
		public static Camera main
		{
			get
			{
				foreach (GameObject r in Engine.roots.ToArray())
					foreach (Camera c in r.GetComponentsInChildren<Camera>()) if (c.enabled) return c;
				return null;
			}
		}
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float h = orthographicSize, w = h * Screen.width / Screen.height;
			Vector3 local = new Vector3((p.x / Screen.width * 2 - 1) * w, (p.y / Screen.height * 2 - 1) * h, p.z);
			return transform.rotation.Rotate(local) + transform.position;
		}
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			float h = orthographicSize, w = h * Screen.width / Screen.height;
			Vector3 local = transform.rotation.Inverse().Rotate(p - transform.position);
			return new Vector3((local.x / w + 1) / 2 * Screen.width, (local.y / h + 1) / 2 * Screen.height, local.z);
		}
	}
}
