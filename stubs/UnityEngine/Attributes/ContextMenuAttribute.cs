// Stand-in for UnityEngine.ContextMenuAttribute (Unity engine): editor hint, no effect here.
using System;

namespace UnityEngine
{
	public sealed class ContextMenuAttribute : Attribute
	{
		public ContextMenuAttribute(string itemName)
		{
		}
	}
}
