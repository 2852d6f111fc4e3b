// Stand-in for UnityEngine.AsyncOperation (Unity engine): a background task a coroutine waits on until it is done.
using System.Threading.Tasks;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		readonly Task task;

		internal AsyncOperation(Task task)
		{
			this.task = task;
		}

		public bool isDone
		{
			get { return task.IsCompleted; }
		}

		internal override bool keepWaiting
		{
			get { return !isDone; }
		}
	}
}
