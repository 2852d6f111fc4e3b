// Stand-in for UnityEngine.Assertions.Assert (Unity engine): throws when an assertion fails.
using System;

namespace UnityEngine.Assertions
{
	public static class Assert
	{
		public static void IsTrue(bool condition, string message = null)
		{
			// Throws InvalidOperationException where Unity throws AssertionException.
			if (!condition)
				throw new InvalidOperationException(message ?? "Assertion failed. Value was False");
		}
	}
}
