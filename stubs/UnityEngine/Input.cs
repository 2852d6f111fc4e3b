// Stand-in for UnityEngine.Input (Unity engine): touches and key releases fed by the host for the next frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static Touch[] touches = new Touch[0];

		static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();

		public static bool multiTouchEnabled { get; set; } = true;

		public static int touchCount
		{
			get { return touches.Length; }
		}

		public static Touch GetTouch(int index)
		{
			return touches[index];
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return keysUp.Contains(key);
		}

		public static void SetTouches(params Touch[] frameTouches)
		{
			touches = frameTouches ?? new Touch[0];
		}

		public static void SetKeyUp(KeyCode key)
		{
			keysUp.Add(key);
		}

		internal static void EndFrame()
		{
			touches = new Touch[0];
			keysUp.Clear();
		}
	}
}
