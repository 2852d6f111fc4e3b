// Stand-in for UnityEngine.AnimatorStateInfo (Unity engine): a snapshot of an Animator's current state.
namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		/// <summary>
		/// Writable here; read-only in Unity.
		/// </summary>
		public float length;
	}
}
