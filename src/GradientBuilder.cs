using UnityEngine;

/// <summary>
/// Gradient backdrop of a board background section.
/// </summary>
public class GradientBuilder : MonoBehaviour
{
	public bool Enabled
	{
		set {if(GetComponent<MeshRenderer>() != null) GetComponent<MeshRenderer>().enabled = value;}
	}
}
