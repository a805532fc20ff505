using UnityEngine;

/// <summary>
/// The board's backdrop ("BlurCamera"), behind a level in place of the map: "Show" sets up the
/// backgrounds of the section in param2, "Hide" takes them down.
/// </summary>
public class BlurCameraScript : SafeEventListener
{
	public BoardBackgroundsScript backgrounds;

	private void Awake ()
	{
		EventManager.Instance.AddListener(this, "WindowEvent");
	}

	protected override void HandleEvent (IEvent e)
	{
		WindowEvent we = (WindowEvent)e;
		if (we.name.Equals(name)) {
			if (we.action.Equals("Show")) {
				backgrounds.Init(we.param2);
			}
			else if (we.action.Equals("Hide")) {
				backgrounds.Deinit();
			}
		}
	}
}
