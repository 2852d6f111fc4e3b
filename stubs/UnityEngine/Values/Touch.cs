// Stand-in for UnityEngine.Touch (Unity engine): one touch, filled by the host through Input.
namespace UnityEngine
{
	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}
}
