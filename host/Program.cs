// The start program (ours, not a stand-in): starts the game's server stand-in (its state kept beside the
// prefs file) or takes another server's address, points the game at it,
// loads the start scene (mobile "init", or web "initDesktop" with the page's parameters handed to
// FlashManager), runs the start and then typed commands from stdin or a script file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

static class Program
{
	const string Usage = "usage: host [--desktop] [--prefs FILE] [--seed FILE] [--script FILE] [--server URL (mobile start)]\n"
		+ "commands: frames N | wait SECONDS | click PATH | type PATH TEXT | down X Y | move X Y | up | screen | quit";
	static float x, y;
	static bool down;

	static int Main(string[] args)
	{
		bool desktop = false;
		string seed = null, script = null, url = null;
		for (int i = 0; i < args.Length; i++) {
			if (args[i] == "--desktop") desktop = true;
			else if (args[i] == "--prefs" && i + 1 < args.Length) EngineHost.PrefsPath = args[++i];
			else if (args[i] == "--seed" && i + 1 < args.Length) seed = args[++i];
			else if (args[i] == "--script" && i + 1 < args.Length) script = args[++i];
			else if (args[i] == "--server" && i + 1 < args.Length) url = args[++i];
			else { Console.Error.WriteLine(Usage); return 2; }
		}
		if (desktop && url != null) { Console.Error.WriteLine(Usage); return 2; }

		// A debug build: the game's own log (Utils.DebugLog) is printed.
		BuildInfo.IS_DEBUG = true;
		GameServer.Server server = null;
		if (url == null) {
			server = new GameServer.Server(seed, null, Path.ChangeExtension(EngineHost.PrefsPath, null) + ".server.json");
			server.Start();
			Console.WriteLine("server stand-in at " + (url = server.Url));
			Prime31.FacebookCombo.SetProfile(server.FacebookId, server.FacebookFirstName, server.FacebookLastName, server.FacebookEmail, server.FacebookInvitable);
		}
		Config.APP_URL = url;
		// Friends' pictures are Facebook's; the server there has none, so the default icons stay.
		Config.FACEBOOK_IMAGE_URL = url + "picture/%s";
		EngineHost.Platform = desktop ? RuntimePlatform.WindowsWebPlayer : RuntimePlatform.Android;
		// The engine finds component types in the loaded assemblies: the plug-ins' are loaded here, the
		// game's by BuildInfo above.
		RuntimeHelpers.RunModuleConstructor(typeof(tk2dUIItem).Module.ModuleHandle);

		EngineHost.LoadScene(desktop ? "initDesktop" : "init");
		if (desktop)
			// The page's part: it hands the game the player's sync answer and the language.
			FlashManager.Instance.SetParams(new Dictionary<string, object> { { "GAME_DATA", server.WebGameData() }, { "LANGUAGE", "en" } });
		// The start is done when its loader object has gone (at most 20 s).
		string loader = desktop ? "InitDesktopScript" : "InitScript";
		for (int i = 0; i < 1200 && EngineHost.Find(loader) != null; i++) Frames(1);

		TextReader input = script == null ? Console.In : new StringReader(File.ReadAllText(script));
		string line;
		while ((line = input.ReadLine()) != null) {
			string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0) continue;
			try {
				if (!Run(w)) break;
			}
			catch (FormatException) { Console.WriteLine(Usage); }
			catch (IndexOutOfRangeException) { Console.WriteLine(Usage); }
		}
		PlayerPrefs.Save();
		if (server != null) server.Stop();
		return 0;
	}

	static bool Run(string[] w)
	{
		switch (w[0]) {
			case "frames": Frames(int.Parse(w[1])); break;
			case "wait": Frames((int)Math.Ceiling(F(w[1]) * 60)); break;
			case "click": if (!EngineHost.Click(w[1])) Console.WriteLine("not found: " + w[1]); Frames(1); break;
			case "type": Type(w[1], string.Join(" ", w, 2, w.Length - 2)); break;
			case "down": case "move": Pointer(F(w[1]), F(w[2]), w[0] == "down" || down); break;
			case "up": Pointer(x, y, false); break;
			case "screen": Console.Write(EngineHost.Screen()); break;
			case "quit": return false;
			default: Console.WriteLine(Usage); break;
		}
		return true;
	}

	static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	// Fills the text field at the path, as typing into it does.
	static void Type(string path, string text)
	{
		GameObject o = EngineHost.Find(path);
		tk2dUITextInput field = o == null ? null : o.GetComponent<tk2dUITextInput>();
		if (field == null) Console.WriteLine("no text field: " + path);
		else field.Text = text;
		Frames(1);
	}

	static void Pointer(float px, float py, bool press)
	{
		x = px;
		y = py;
		down = press;
		EngineHost.SetPointer(x, y, down);
		Frames(1);
	}

	static void Frames(int n)
	{
		EngineHost.RunFrames(n);
	}
}
