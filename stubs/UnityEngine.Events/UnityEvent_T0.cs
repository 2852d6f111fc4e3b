// Stand-in for UnityEngine.Events.UnityEvent<T0> (Unity engine): runtime listeners only, called in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	[Serializable]
	public abstract class UnityEvent<T0>
	{
		[NonSerialized]
		List<UnityAction<T0>> calls;

		public void AddListener(UnityAction<T0> call)
		{
			(calls ??= new List<UnityAction<T0>>()).Add(call);
		}

		public void Invoke(T0 arg0)
		{
			if (calls == null)
				return;
			foreach (var call in calls.ToArray())
				call(arg0);
		}
	}
}
