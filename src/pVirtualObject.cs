using UnityEngine;


/// <summary>
/// Plain in-memory node with parent/child links, transform values, a name and optional object
/// references.
/// </summary>
public class pVirtualObject
{
	public pVirtualObject parent;
    public pVirtualObject[] children;
    
	public Vector3 position;
	public Quaternion rotation;
	public Vector3 scale;
	
	public string name;
	
	public GameObject gameObject;
	public tk2dBaseSprite sprite;
	
    public bool isTransparent = true;  
}
