using UnityEngine;

/// <summary>
/// Resting places of side panels in UI units: x from the left edge (0) to VirtualWidth, y from the
/// bottom (-VirtualHeight/2) to the top (VirtualHeight/2). The z of the transform is kept.
/// </summary>
public class GUIPosition {
	public static Vector3 GetPosition(Transform t, ScreenPosition p) {
		float w = GUIManager.Instance.VirtualWidth;
		float h = GUIManager.Instance.VirtualHeight / 2;
		float z = t.localPosition.z;
		switch (p) {
			case ScreenPosition.LEFT: return new Vector3(0, 0, z);
			case ScreenPosition.RIGHT: return new Vector3(w, 0, z);
			case ScreenPosition.BOTTOM_LEFT: return new Vector3(0, -h, z);
			case ScreenPosition.BOTTOM_RIGHT: return new Vector3(w, -h, z);
			case ScreenPosition.UP: return new Vector3(w / 2, h, z);
			default: return new Vector3(w / 2, -h, z);
		}
	}

	/// <summary>
	/// The hidden place: the resting place pushed off the panel's edge of the screen, by offX for the
	/// left and right panels and by offY for the others.
	/// </summary>
	public static Vector3 GetFinalPosition(Transform t, ScreenPosition p, float offX, float offY) {
		Vector3 pos = GetPosition(t, p);
		switch (p) {
			case ScreenPosition.LEFT: pos.x -= offX; break;
			case ScreenPosition.RIGHT: pos.x += offX; break;
			case ScreenPosition.UP: pos.y += offY; break;
			default: pos.y -= offY; break;
		}
		return pos;
	}
}
