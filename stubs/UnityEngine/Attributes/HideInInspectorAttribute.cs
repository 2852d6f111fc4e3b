// Stand-in for UnityEngine.HideInInspectorAttribute (Unity engine): inspector hint, no effect here.
using System;

namespace UnityEngine
{
	public sealed class HideInInspectorAttribute : Attribute
	{
	}
}
