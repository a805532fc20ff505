/*
 * Checks that GUIWindowHorizontal counts an open window once and runs the callback given with Show
 * when it is hidden.
 */
using UnityEngine;
using Xunit;

// A window's open count and close callback.
[Collection("Player state")]
public class GuiTests
{
	[Fact]
	public void WindowCountsOnceAndRunsItsCloseCallback()
	{
		// The open count is static, so it is cleared first.
		GUIWindowHorizontal.ClearWindowsOpen();
		new GameObject("TestWindow").AddComponent<GUIWindowHorizontal>();
		int closed = 0;

		EventManager.Instance.TriggerEvent(new WindowEvent("TestWindow", "Show", "test", (obj) => closed++));
		// A second Show on an open window must leave the count at 1.
		EventManager.Instance.TriggerEvent(new WindowEvent("TestWindow", "Show"));
		Assert.Equal(1, GUIWindowHorizontal.WINDOWS_OPEN);
		Assert.Equal(0, closed);

		EventManager.Instance.TriggerEvent(new WindowEvent("TestWindow", "Hide"));
		Assert.Equal(0, GUIWindowHorizontal.WINDOWS_OPEN);
		Assert.Equal(1, closed);
	}
}
