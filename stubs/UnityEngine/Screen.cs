// Stand-in for UnityEngine.Screen (Unity engine): a fixed screen whose size and dpi the host sets.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; private set; } = 1080;

		public static int height { get; private set; } = 1920;

		public static float dpi { get; set; } = 320f;

		public static bool fullScreen { get; set; } = true;

		public static int sleepTimeout { get; set; }

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}
}
