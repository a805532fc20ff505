using UnityEngine;

/// <summary>
/// Screen metrics in UI units. The 3:4 portrait design always fits on screen; the other side grows
/// with the screen, so VirtualWidth >= DesignWidth and VirtualHeight >= DesignHeight. Read from
/// Screen on every access, so it is valid from the first Awake.
/// </summary>
public class GUIManager {
	private static GUIManager instance;
	public static GUIManager Instance {
		get {
			if (instance == null) {
				instance = new GUIManager();
			}
			return instance;
		}
	}

	public float DesignWidth {
		get { return 1536f; }
	}

	public float DesignHeight {
		get { return 2048f; }
	}

	/// <summary>
	/// Width over height of the screen.
	/// </summary>
	float screenAspect {
		get { return (float)Screen.width / (float)Screen.height; }
	}

	public float VirtualWidth {
		get { return Mathf.Max(DesignWidth, DesignHeight * screenAspect); }
	}

	public float VirtualHeight {
		get { return Mathf.Max(DesignHeight, DesignWidth / screenAspect); }
	}

	/// <summary>
	/// Long side over short side, e.g. 1.33 on a 4:3 tablet and 1.5 on an iPhone 4.
	/// </summary>
	public float AspectRatio {
		get { return (float)Mathf.Max(Screen.width, Screen.height) / Mathf.Min(Screen.width, Screen.height); }
	}

	/// <summary>
	/// Phones are the screens at least as long as 3:2; tablets are squarer.
	/// </summary>
	public bool IsCellphone {
		get { return AspectRatio >= 1.5f; }
	}
}
