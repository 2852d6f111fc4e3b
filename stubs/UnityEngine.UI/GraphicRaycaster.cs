// Stand-in for UnityEngine.UI.GraphicRaycaster (Unity UI): headless; the host's presses go through EventSystem.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class GraphicRaycaster : UIBehaviour
	{
	}
}
