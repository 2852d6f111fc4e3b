// Stand-in for UnityEngine.EventSystems.StandaloneInputModule (Unity UI): while disabled, the EventSystem delivers no pointer events.
namespace UnityEngine.EventSystems
{
	public class StandaloneInputModule : UIBehaviour
	{
		/// <summary>
		/// Unity's StandaloneInputModule has no static current; here Awake keeps the last one
		/// awoken.
		/// </summary>
		public static StandaloneInputModule current;

		protected override void Awake()
		{
			current = this;
		}
	}
}
