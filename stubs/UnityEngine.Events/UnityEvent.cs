// Stand-in for UnityEngine.Events.UnityEvent (Unity engine): runtime listeners only, called in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	[Serializable]
	public class UnityEvent
	{
		[NonSerialized]
		List<UnityAction> calls;

		public void AddListener(UnityAction call)
		{
			(calls ??= new List<UnityAction>()).Add(call);
		}

		public void RemoveAllListeners()
		{
			calls?.Clear();
		}

		public void Invoke()
		{
			if (calls == null)
				return;
			foreach (var call in calls.ToArray())
				call();
		}
	}
}
