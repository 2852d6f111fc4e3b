// Stand-in for UnityEngine.SerializeFieldAttribute (Unity engine): marks a private field as serialized, so Instantiate copies it.
using System;

namespace UnityEngine
{
	public sealed class SerializeFieldAttribute : Attribute
	{
	}
}
