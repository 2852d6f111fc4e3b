// Stand-in for UnityEngine.MonoBehaviour (Unity engine): script base; messages are sent by PlayerLoop, coroutines run once a frame.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;

		internal bool onEnableSent;

		internal bool started;

		internal readonly List<Coroutine> coroutines = new List<Coroutine>();

		public bool useGUILayout { get; set; } = true;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (m_GameObject == null || !m_GameObject.activeCached)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + (m_GameObject == null ? "" : name) + "' is inactive!");
				return null;
			}
			Coroutine coroutine = new Coroutine(routine);
			coroutines.Add(coroutine);
			coroutine.Step();
			return coroutine;
		}

		public static void print(object message)
		{
			Debug.Log(message);
		}
	}
}
