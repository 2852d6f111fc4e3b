// Stand-in for UnityEngine.Events.UnityAction<T0> (Unity engine): a one-argument callback.
namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);
}
