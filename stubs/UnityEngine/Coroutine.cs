// Stand-in for UnityEngine.Coroutine (Unity engine): an IEnumerator stepped once a frame, with nested IEnumerators and YieldInstruction waits.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine
	{
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();

		YieldInstruction wait;

		internal int lastFrame;

		internal bool done;

		internal Coroutine(IEnumerator routine)
		{
			stack.Push(routine);
		}

		internal void Step()
		{
			lastFrame = Time.frameCount;
			if (wait != null)
			{
				if (wait.keepWaiting)
					return;
				wait = null;
			}
			while (stack.Count > 0)
			{
				IEnumerator e = stack.Peek();
				try
				{
					if (!e.MoveNext())
					{
						stack.Pop();
						continue;
					}
				}
				catch (Exception ex)
				{
					Debug.LogException(ex);
					break;
				}
				if (e.Current is IEnumerator nested)
				{
					stack.Push(nested);
					continue;
				}
				// Yielding a Coroutine waits for nothing here, unlike Unity, which waits until
				// that coroutine ends.
				wait = e.Current as YieldInstruction;
				return;
			}
			done = true;
		}
	}
}
