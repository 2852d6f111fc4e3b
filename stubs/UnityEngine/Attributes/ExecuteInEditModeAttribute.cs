// Stand-in for UnityEngine.ExecuteInEditModeAttribute (Unity engine): editor hint, no effect here.
using System;

namespace UnityEngine
{
	public sealed class ExecuteInEditModeAttribute : Attribute
	{
	}
}
