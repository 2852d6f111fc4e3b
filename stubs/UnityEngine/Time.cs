// Stand-in for UnityEngine.Time (Unity engine): every frame advances by the fixed step the host sets in fixedDeltaTime.
namespace UnityEngine
{
	public static class Time
	{
		public static float fixedDeltaTime { get; set; } = 0.02f;

		public static float deltaTime { get; private set; }

		public static float unscaledDeltaTime { get; private set; }

		public static float time { get; private set; }

		public static int frameCount { get; private set; }

		internal static void BeginFrame()
		{
			frameCount++;
			deltaTime = unscaledDeltaTime = fixedDeltaTime;
			time += fixedDeltaTime;
		}

		internal static void Reset()
		{
			frameCount = 0;
			deltaTime = unscaledDeltaTime = time = 0f;
		}
	}
}
