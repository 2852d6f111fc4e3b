// Stand-in for UnityEngine.UI.Mask (Unity UI): headless, clips nothing; only its enabled state matters.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Mask : UIBehaviour
	{
	}
}
