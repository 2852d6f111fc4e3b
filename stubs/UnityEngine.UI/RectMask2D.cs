// Stand-in for UnityEngine.UI.RectMask2D (Unity UI): headless, clips nothing; only its enabled state matters.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class RectMask2D : UIBehaviour
	{
	}
}
