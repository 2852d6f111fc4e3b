// Stand-in for UnityEngine.AnimationClip (Unity engine): name, length and events.
namespace UnityEngine
{
	public class AnimationClip : Object
	{
		/// <summary>
		/// Writable here; read-only in Unity.
		/// </summary>
		public float length;
		public AnimationEvent[] events = new AnimationEvent[0];
	}
}
