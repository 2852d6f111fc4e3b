// Stand-in for UnityEngine.TouchPhase (Unity engine).
namespace UnityEngine
{
	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}
}
