// A dot type named by its DotInfo name, with its spawn chance in a difficulty.
using System;
using UnityEngine;

[Serializable]
internal struct DotPointerStruct
{
	[SerializeField]
	internal string PTR;

	/// <summary>
	/// Zero leaves the type out of the level, because DifficultStruct filters on it.
	/// </summary>
	[SerializeField]
	internal float RandomChance;
}
