// Stand-in for UnityEngine.EventSystems.IPointerClickHandler (Unity UI): receives a click (press and release).
namespace UnityEngine.EventSystems
{
	public interface IPointerClickHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}
}
