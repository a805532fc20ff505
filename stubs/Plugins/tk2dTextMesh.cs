// Stand-in for 2D Toolkit: tk2dTextMesh, a text label. It holds its text and colour; nothing is drawn,
// so a change counts at once (Commit has nothing left to do).
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class tk2dTextMesh : MonoBehaviour
{
	public string text = "";
	public Color color = new Color(1, 1, 1, 1);
	public int textureGradient;

	public string Text { get { return text; } set { text = value; } }
	public float alpha { get { return color.a; } set { color.a = value; } }
	public void Commit() { }
	// Shows or hides the label's renderer.
	public bool Enabled { set { MeshRenderer r = GetComponent<MeshRenderer>(); if (r) r.enabled = value; } }

	// What the host's screen listing shows: the text while it can be seen.
	internal string Describe()
	{
		MeshRenderer r = GetComponent<MeshRenderer>();
		if (r && !r.enabled || color.a <= 0 || string.IsNullOrEmpty(text)) return null;
		return text;
	}
}
