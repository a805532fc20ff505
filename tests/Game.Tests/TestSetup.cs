using System.Runtime.CompilerServices;

// No test reaches the address written in Config: until a test starts the server stand-in, the game
// talks to a closed port on this machine.
static class TestSetup
{
	[ModuleInitializer]
	internal static void PointAtThisMachine()
	{
		Config.APP_URL = "http://127.0.0.1:1/";
		Config.FACEBOOK_IMAGE_URL = "http://127.0.0.1:1/%s";
	}
}
