// Stand-in for UnityEngine.YieldInstruction (Unity engine): something a coroutine can wait on.
namespace UnityEngine
{
	public class YieldInstruction
	{
		/// <summary>
		/// Always false in this stub; Unity's YieldInstruction has no keepWaiting member.
		/// </summary>
		internal virtual bool keepWaiting
		{
			get { return false; }
		}
	}
}
