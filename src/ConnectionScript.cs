using UnityEngine;

/// <summary>
/// Line between two selected tiles; the board places and rotates it.
/// </summary>
public class ConnectionScript : MonoBehaviour
{
	public tk2dSprite lineSprite;

	public void Init(Color color)
	{
		lineSprite.color = color;
	}
}
