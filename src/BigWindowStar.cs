using UnityEngine;

/// <summary>
/// One of the three big stars of the select-level window.
/// </summary>
public class BigWindowStar : MonoBehaviour
{
	public tk2dSprite litSprite;

	public void SetState(bool lit)
	{
		litSprite.Enabled = lit;
	}
}
