// Stand-in for the UniWebView plugin's helper: the screen size in pixels, taken from the engine's screen.
public static class UniWebViewHelper
{
	public static int screenHeight
	{
		get { return UnityEngine.Screen.height; }
	}

	public static int screenWidth
	{
		get { return UnityEngine.Screen.width; }
	}
}
