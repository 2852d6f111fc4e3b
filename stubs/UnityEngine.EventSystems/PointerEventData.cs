// Stand-in for UnityEngine.EventSystems.PointerEventData (Unity UI): the pointer a UI event comes from.
namespace UnityEngine.EventSystems
{
	public class PointerEventData
	{
		public int pointerId { get; set; }
		public Vector2 position { get; set; }
		public Camera enterEventCamera { get; set; }
	}
}
