// Stand-in for UnityEngine.AddComponentMenuAttribute (Unity engine): editor hint, no effect here.
using System;

namespace UnityEngine
{
	public sealed class AddComponentMenuAttribute : Attribute
	{
		public AddComponentMenuAttribute(string menuName, int order)
		{
		}
	}
}
