// Stand-in for UnityEngine.EventSystems.IPointerDownHandler (Unity UI): receives a pointer press.
namespace UnityEngine.EventSystems
{
	public interface IPointerDownHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}
}
