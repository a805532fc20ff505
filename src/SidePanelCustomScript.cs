/*
 * Base for side panels that place themselves once at a screen position and leave animation to
 * subclasses through onShow and onHide. It tracks isShown for the Show, Hide and IsShown
 * WindowEvents.
 */
using UnityEngine;

public class SidePanelCustomScript : SafeEventListener
{
	public ScreenPosition position;
	
	protected bool isShown;

	void Awake()
	{
		transform.localPosition = GUIPosition.GetPosition(transform, position);

		EventManager.Instance.AddListener(this, "WindowEvent");
	}

	protected override void HandleEvent (IEvent e)
	{
		if (e is WindowEvent) 
		{
			WindowEvent we = e as WindowEvent;
			if (we.name.Equals(this.name))
			{
				if (we.action.Equals("Show")) 
				{
					Show(we.animate);
				}
				else
				if (we.action.Equals("Hide")) 
				{
					Hide(we.animate);
				}
				else
				if (we.action.Equals("IsShown")) 
				{
					we.callback(isShown);
				}
			}
		}

		// Called for every received event, including ones for other windows, so subclasses see
		// them all.
		onHandleEvent(e);
	}

	protected virtual void onHandleEvent (IEvent e) {}

	protected virtual void onShow (bool animate) {}
	
	protected virtual void onHide (bool animate) {}

	/// <summary>
	/// Animated calls are skipped when the panel is already shown; non-animated calls always run
	/// onShow and set the flag.
	/// </summary>
	public void Show(bool animate = true)
	{
		if (animate)
		{
			if (!isShown)
			{
				onShow(animate);

				isShown = true;
			}
		}
		else
		{
			onShow(animate);

			isShown = true;
		}
	}

	public void Hide(bool animate = true)
	{
		if (animate)
		{
			if (isShown)
			{
				onHide(animate);

				isShown = false;
			}
		}
		else
		{
			onHide(animate);

			isShown = false;
		}
	}
}
