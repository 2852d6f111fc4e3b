// Stand-in for UnityEngine.Canvas (Unity UI): headless; nothing is laid out or drawn.
namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		public bool pixelPerfect { get; set; }

		public static void ForceUpdateCanvases()
		{
		}
	}
}
