// Stand-in for UnityEngine.HeaderAttribute (Unity engine): inspector hint, no effect here.
using System;

namespace UnityEngine
{
	public sealed class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header)
		{
		}
	}
}
