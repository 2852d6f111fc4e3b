// Stand-in for UnityEngine.SpaceAttribute (Unity engine): inspector hint, no effect here.
using System;

namespace UnityEngine
{
	public sealed class SpaceAttribute : Attribute
	{
	}
}
