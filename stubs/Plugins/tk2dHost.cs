// Stand-in for 2D Toolkit: its part in the engine stand-in's host API. The screen listing shows a label's
// text and a sprite's name; a click on an object clicks its tk2dUIItem (or the item of its toggle or other
// item control). Registered when this assembly is first used.
using System.Runtime.CompilerServices;
using UnityEngine;

static class tk2dHost
{
#pragma warning disable CA2255 // a library's module initializer is the point here
	[ModuleInitializer]
#pragma warning restore CA2255
	internal static void Register()
	{
		EngineHost.Describers.Add(c =>
		{
			string s;
			if (c is tk2dTextMesh) return (s = ((tk2dTextMesh)c).Describe()) == null ? null : "text: " + s;
			if (c is tk2dBaseSprite) return (s = ((tk2dBaseSprite)c).Describe()) == null ? null : "sprite: " + s;
			return null;
		});
		EngineHost.Clicker = Click;
	}

	static void Click(GameObject g)
	{
		tk2dUIItem item = g.GetComponent<tk2dUIItem>();
		if (!item)
		{
			tk2dUIBaseItemControl control = g.GetComponent<tk2dUIBaseItemControl>();
			if (control) item = control.uiItem;
		}
		if (item) item.SimulateClick();
		else Debug.Log("click: no tk2dUIItem on " + g.name);
	}
}
